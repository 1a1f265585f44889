/*
 * Sets up the MVC application at startup by registering all areas, then the routes from
 * RouteConfig.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace GalsaRa
{
    public class MvcApplication : System.Web.HttpApplication
    {

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
