/*
 * Maintains the wlprocedurereasons table through list, details, create, edit and delete actions
 * that look rows up by ProcReasonNo. All actions share the controller's worklistEntities context.
 * Reading actions render a view of one row or all rows. Writing actions validate, commit through
 * SaveChanges and redirect to Index, or redisplay the form when validation fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class ProcedureReasonsController : Controller
    {
        private worklistEntities db = new worklistEntities();
        
        public ViewResult Index()
        {
            // The query runs here rather than in the view, while the context is open.
            return View(db.wlprocedurereasons.ToList());
        }

        public ViewResult Details(int id)
        {
           // Single requires exactly one row with this ProcReasonNo and throws otherwise, so a
           // stale link produces an error.
           wlprocedurereason procedurereason = db.wlprocedurereasons.Single(x => x.ProcReasonNo  == id);
            return View(procedurereason);
        }
        
        public ActionResult Create()
        {
            var view = new wlprocedurereason();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlprocedurereason procedurereason)
        {
            if (ModelState.IsValid) {
                db.wlprocedurereasons.Add(procedurereason);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            // Returning the view rather than redirecting keeps ModelState, so the form shows the
            // validation messages for the entered values.
            return View(procedurereason);
        }
        
        public ActionResult Edit(int id)
        {
            wlprocedurereason procedurereason = db.wlprocedurereasons.Single(x => x.ProcReasonNo == id);
            return View(procedurereason);
        }

        [HttpPost]
        public ActionResult Edit(wlprocedurereason procedurereason)
        {
            if (ModelState.IsValid) {
                // Tells the context to treat the posted entity as an existing row keyed by its
                // ProcReasonNo. The Modified state on the next line then makes SaveChanges issue
                // an update of all its columns.
                db.wlprocedurereasons.Attach(procedurereason);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(procedurereason, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(procedurereason);
        }

        public ActionResult Delete(int id)
        {
            wlprocedurereason procedurereason = db.wlprocedurereasons.Single(x => x.ProcReasonNo == id);
             return View(procedurereason);
        }

        /// <summary>
        /// ActionName maps this method to Delete for POST requests, so the form on the confirmation
        /// page posts back to the same URL.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            wlprocedurereason procedurereason = db.wlprocedurereasons.Single(x => x.ProcReasonNo == id);
            db.wlprocedurereasons.Remove(procedurereason);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // disposing is false only when called from a finalizer, when the context must not be
            // touched.
            if (disposing) {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
