/*
 * Sends the site root to the worklists list and serves two static pages whose only content beyond
 * the view is a message set in ViewBag.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace DICOMWorklistManager.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("Index", "worklists");
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your app description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
