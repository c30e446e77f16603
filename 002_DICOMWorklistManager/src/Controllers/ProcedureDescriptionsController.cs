/*
 * Lets users list, inspect, add, change and remove wlproceduredescriptions rows, each found by its
 * ProcDescNo. Reads go through the controller's worklistEntities context and end in a view. Each
 * write changes tracked state in that same context, commits it with SaveChanges, and redirects to
 * Index. Delete is split so that a GET only shows the row and the POST to the same action name
 * performs the removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class ProcedureDescriptionsController : Controller
    {
        private worklistEntities db = new worklistEntities();
        
        public ViewResult Index()
        {
            // Materialized here so the view gets a complete list while the context is still open.
            return View(db.wlproceduredescriptions.ToList());
        }

        public ViewResult Details(int id)
        {
            // Throws when ProcDescNo matches zero or several rows, so the view is never given
            // null.
            wlproceduredescription proceduredescription = db.wlproceduredescriptions.Single(x => x.ProcDescNo == id);
            return View(proceduredescription);
        }
        
        public ActionResult Create()
        {
            var view = new wlproceduredescription();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlproceduredescription proceduredescription)
        {
            if (ModelState.IsValid) {
                // Add marks the new entity for insert; nothing reaches the database until
                // SaveChanges on the next line.
                db.wlproceduredescriptions.Add(proceduredescription);
                db.SaveChanges();
                // Redirecting after a successful post means a browser refresh reloads Index
                // instead of inserting the row a second time.
                return RedirectToAction("Index");  
            }
            return View(proceduredescription);
        }
        
        public ActionResult Edit(int id)
        {
            wlproceduredescription proceduredescription = db.wlproceduredescriptions.Single(x => x.ProcDescNo == id);
            return View(proceduredescription);
        }

        [HttpPost]
        public ActionResult Edit(wlproceduredescription proceduredescription)
        {
            if (ModelState.IsValid) {
                // The posted object was never loaded by this context, so it is attached and then
                // forced to Modified. Attach alone would leave it Unchanged, and SaveChanges would
                // write nothing.
                db.wlproceduredescriptions.Attach(proceduredescription);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(proceduredescription, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(proceduredescription);
        }

        public ActionResult Delete(int id)
        {
            wlproceduredescription proceduredescription = db.wlproceduredescriptions.Single(x => x.ProcDescNo == id);
             return View(proceduredescription);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            wlproceduredescription proceduredescription = db.wlproceduredescriptions.Single(x => x.ProcDescNo == id);
            db.wlproceduredescriptions.Remove(proceduredescription);
            // If the database rejects the delete, SaveChanges throws and the redirect is not
            // reached.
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
