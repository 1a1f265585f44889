/*
 * Renders the public website's static pages (home, gallery, about us and contact us), each as a
 * view with no model or data access.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace GalsaRa.Controllers
{
    public class WebsiteController : Controller
    {
        // GET: Website
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Gallery()
        {
            return View();
        }
        public ActionResult AboutUs()
        {
            return View();
        }

        public ActionResult ContactUs()
        {
            return View();
        }
    }
}
