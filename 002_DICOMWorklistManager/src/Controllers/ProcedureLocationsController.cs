/*
 * Serves the maintenance pages for the wlprocedurelocations table, keyed by ProcLocNo. A
 * worklistEntities context created with the controller backs every action and is disposed with it.
 * GET actions read one row, or all rows, into a view. POST actions check ModelState, apply an
 * insert, update or delete, save, and send the browser back to Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class ProcedureLocationsController : Controller
    {
        /// <summary>
        /// Not shared between requests, since each request gets its own controller and so its own
        /// context.
        /// </summary>
        private worklistEntities db = new worklistEntities();
        
        public ViewResult Index()
        {
            return View(db.wlprocedurelocations.ToList());
        }

        public ViewResult Details(int id)
        {
            wlprocedurelocation procedurelocation = db.wlprocedurelocations.Single(x => x.ProcLocNo == id);
            return View(procedurelocation);
        }
        
        public ActionResult Create()
        {
            // The empty entity lets the Create view render with the model's default values.
            var view = new wlprocedurelocation();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlprocedurelocation procedurelocation)
        {
            // ModelState holds the binding and validation results for the posted
            // procedurelocation; only a valid model is written.
            if (ModelState.IsValid) {
                db.wlprocedurelocations.Add(procedurelocation);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            return View(procedurelocation);
        }
        
        public ActionResult Edit(int id)
        {
            wlprocedurelocation procedurelocation = db.wlprocedurelocations.Single(x => x.ProcLocNo == id);
            return View(procedurelocation);
        }

        [HttpPost]
        public ActionResult Edit(wlprocedurelocation procedurelocation)
        {
            if (ModelState.IsValid) {
                // The cast on the next line reaches the underlying ObjectContext to set the entity
                // state. The full row, keyed by ProcLocNo, is then rewritten on save.
                db.wlprocedurelocations.Attach(procedurelocation);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(procedurelocation, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(procedurelocation);
        }

        public ActionResult Delete(int id)
        {
            // This GET only displays the row for confirmation; nothing changes until the POST
            // below.
            wlprocedurelocation procedurelocation = db.wlprocedurelocations.Single(x => x.ProcLocNo == id);
             return View(procedurelocation);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // Single throws if the row was already removed, so a repeated confirmation fails
            // rather than silently succeeding.
            wlprocedurelocation procedurelocation = db.wlprocedurelocations.Single(x => x.ProcLocNo == id);
            db.wlprocedurelocations.Remove(procedurelocation);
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
