/*
 * Manages rows of wlperformingphysicians, identified by PerfNo, through list, details, create,
 * edit and two-step delete pages. Every action uses the controller's single worklistEntities
 * context. GET actions look up one row, or the full table, for a view. POST actions change the
 * context, save, and redirect to Index. The context lives only as long as the controller and is
 * disposed with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class PerformingPhysiciansController : Controller
    {
        private worklistEntities db = new worklistEntities();
        
        public ActionResult Index()
        {         
            // The full table is loaded into memory and passed as a list; no paging or filtering
            // happens here.
            return View(db.wlperformingphysicians.ToList());
        }

        public ActionResult Details(int id)
        {
            // With no match for PerfNo, Single throws InvalidOperationException instead of
            // returning null.
            wlperformingphysician perfPhysician = db.wlperformingphysicians.Single(x => x.PerfNo == id);
            return View(perfPhysician);
        }
        
        public ActionResult Create()
        {
            var view = new wlperformingphysician();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlperformingphysician perfPhysician)
        {
            if (ModelState.IsValid) {
                db.wlperformingphysicians.Add(perfPhysician);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            // Invalid input returns the same form with the submitted entity, so the user's entries
            // and validation messages stay on screen.
            return View(perfPhysician);
        }
        
        public ActionResult Edit(int id)
        {
            wlperformingphysician perfPhysician = db.wlperformingphysicians.Single(x => x.PerfNo == id);
            return View(perfPhysician);
        }

        [HttpPost]
        public ActionResult Edit(wlperformingphysician perfPhysician)
        {
            if (ModelState.IsValid) {
                // Attaching the detached posted object lets the context track it. The context must
                // not already track another instance with the same key, which holds because
                // nothing earlier in this action loads one.
                db.wlperformingphysicians.Attach(perfPhysician);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(perfPhysician, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(perfPhysician);
        }

        public ActionResult Delete(int id)
        {
            wlperformingphysician perfPhysician = db.wlperformingphysicians.Single(x => x.PerfNo == id);
             return View(perfPhysician);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // The row is loaded again before removal because Remove needs a tracked entity; the id
            // comes from the confirming post.
            wlperformingphysician perfPhysician = db.wlperformingphysicians.Single(x => x.PerfNo == id);
            db.wlperformingphysicians.Remove(perfPhysician);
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
