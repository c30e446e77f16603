/*
 * MVC controller that lists, shows, creates, edits and deletes wlmanagerconfig rows through a
 * single worklistEntities context held by each controller instance. GET actions load a row by
 * ConfNo and pass it to a view. POST actions write only when model binding passed validation, and
 * otherwise redisplay the posted object. Successful writes redirect to Index, and Dispose releases
 * the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity.Infrastructure;
using DICOMWorklistManager.Models;

namespace DICOMWorklistManager.Controllers
{
    public class WLManagerConfigurationController : Controller
    {
        /// <summary>
        /// Every action in a request uses this one context, and Dispose below releases it.
        /// </summary>
        private worklistEntities db = new worklistEntities();

        //
        // GET: /WLManagerConfiguration/

        public ViewResult Index()
        {
            return View(db.wlmanagerconfigs.ToList());
        }

        //
        // GET: /WLManagerConfiguration/Details/5

        public ViewResult Details(int id)
        {
            // Single throws when no row, or more than one row, has this ConfNo, so an unknown id
            // ends in an exception rather than an empty view.
            wlmanagerconfig wlmanagerconfig = db.wlmanagerconfigs.Single(x => x.ConfNo == id);
            return View(wlmanagerconfig);
        }

        //
        // GET: /WLManagerConfiguration/Create

        public ActionResult Create()
        {
            wlmanagerconfig conf = new wlmanagerconfig() ;
            return View(conf);
        } 

        //
        // POST: /WLManagerConfiguration/Create

        [HttpPost]
        public ActionResult Create(wlmanagerconfig wlmanagerconfig)
        {
            if (ModelState.IsValid)
            {
                db.wlmanagerconfigs.Add(wlmanagerconfig);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // Re-renders the form with the submitted values and the validation errors.
            return View(wlmanagerconfig);
        }
        
        //
        // GET: /WLManagerConfiguration/Edit/5
 
        public ActionResult Edit(int id)
        {
            wlmanagerconfig wlmanagerconfig = db.wlmanagerconfigs.Single(x => x.ConfNo == id);
           
            return View(wlmanagerconfig);
        }

        //
        // POST: /WLManagerConfiguration/Edit/5

        [HttpPost]
        public ActionResult Edit(wlmanagerconfig wlmanagerconfig)
        {
            if (ModelState.IsValid)
            {
                // Attaching and then forcing the Modified state makes SaveChanges update every
                // column of the row whose key matches the posted ConfNo, without reading it first.
                db.wlmanagerconfigs.Attach(wlmanagerconfig);
                ((IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(wlmanagerconfig, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();

                return RedirectToAction("Index");
            }
            return View(wlmanagerconfig);
        }

        //
        // GET: /WLManagerConfiguration/Delete/5
 
        public ActionResult Delete(int id)
        {
            wlmanagerconfig wlmanagerconfig = db.wlmanagerconfigs.Single(x => x.ConfNo == id);
            return View(wlmanagerconfig);
        }

        //
        // POST: /WLManagerConfiguration/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // ActionName lets this POST share the Delete URL, even though its C# name must differ
            // from the GET method with the same signature.
            wlmanagerconfig wlmanagerconfig = db.wlmanagerconfigs.Single(x => x.ConfNo == id);
            db.wlmanagerconfigs.Remove(wlmanagerconfig);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on explicit disposal, not on the finalizer path.
            if (disposing)
                db.Dispose();
            base.Dispose(disposing);
        }

    }
}
