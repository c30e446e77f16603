/*
 * Supplies the admin pages for wlreferringphysicians, where each row is identified by RefNo. The
 * controller owns one worklistEntities context. Index and Details read through it, and Create and
 * Edit write the posted entity after ModelState passes. Deletion is a GET that shows the row
 * followed by a POST that removes it. Each write ends in SaveChanges and a redirect to Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class ReferringPhysiciansController : Controller
    {
        /// <summary>
        /// Created with the controller and released in Dispose; all actions of one request see the
        /// same tracked entities.
        /// </summary>
        private worklistEntities db = new worklistEntities();
        
        public ActionResult Index()
        {         
            // All rows are loaded in one query, in no order set here.
            return View(db.wlreferringphysicians.ToList());
        }

        public ActionResult Details(int id)
        {
            wlreferringphysician refPhysician = db.wlreferringphysicians.Single(x => x.RefNo == id);
            return View(refPhysician);
        }
        
        public ActionResult Create()
        {
            // Gives the create view a model instance to bind its fields to.
            var view = new wlreferringphysician();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlreferringphysician refPhysician)
        {
            if (ModelState.IsValid) {
                db.wlreferringphysicians.Add(refPhysician);
                // SaveChanges inserts the row; if the database rejects it, the exception escapes
                // and no redirect happens.
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            return View(refPhysician);
        }
        
        public ActionResult Edit(int id)
        {
            wlreferringphysician refPhysician = db.wlreferringphysicians.Single(x => x.RefNo == id);
            return View(refPhysician);
        }

        [HttpPost]
        public ActionResult Edit(wlreferringphysician refPhysician)
        {
            if (ModelState.IsValid) {
                // Without the state change on the next line, the attached entity would stay
                // Unchanged and SaveChanges would send no update.
                db.wlreferringphysicians.Attach(refPhysician);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(refPhysician, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(refPhysician);
        }

        public ActionResult Delete(int id)
        {
            wlreferringphysician refPhysician = db.wlreferringphysicians.Single(x => x.RefNo == id);
             return View(refPhysician);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // Looked up again on the POST, since the entity shown by the GET belonged to the
            // earlier request's context.
            wlreferringphysician refPhysician = db.wlreferringphysicians.Single(x => x.RefNo == id);
            db.wlreferringphysicians.Remove(refPhysician);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
