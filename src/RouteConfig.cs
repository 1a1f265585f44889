/*
 * Maps URLs to controller/action/id, so a bare root URL reaches the Home controller's Login
 * action.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace GalsaRa
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                name: "Default",
               url: "{controller}/{action}/{id}",
              defaults: new { controller = "Home", action = "Login", id = UrlParameter.Optional }
            );
        }
    }
}
