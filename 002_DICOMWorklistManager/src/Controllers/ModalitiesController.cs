/*
 * Create, read, update and delete pages for the wlmodalities table, keyed by ModalityNo, working
 * through a worklistEntities context that the controller creates and disposes. Reads fetch one
 * row, or all rows, and pass it to a view. Writes validate the posted model, call SaveChanges,
 * then redirect to Index so that a browser refresh does not repeat the post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class ModalitiesController : Controller
    {
        /// <summary>
        /// Shared by every action on this instance and released in Dispose.
        /// </summary>
        private worklistEntities db = new worklistEntities();
        
        public ViewResult Index()
        {
            return View(db.wlmodalities.ToList());
        }

        public ViewResult Details(int id)
        {
            wlmodality modality = db.wlmodalities.Single(x => x.ModalityNo == id);
            return View(modality);
        }
        
        public ActionResult Create()
        {
            // A fresh entity gives the create form its default values to bind to.
            var view = new wlmodality();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlmodality modality)
        {
            // When validation fails, the posted values go back to the same view, which can show
            // them with their errors, and nothing is saved.
            if (ModelState.IsValid) {
                db.wlmodalities.Add(modality);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            return View(modality);
        }
        
        public ActionResult Edit(int id)
        {
            wlmodality modality = db.wlmodalities.Single(x => x.ModalityNo == id);
            return View(modality);
        }

        [HttpPost]
        public ActionResult Edit(wlmodality modality)
        {
            if (ModelState.IsValid) {
                // Marking the attached entity Modified sends an UPDATE of all mapped columns for
                // the posted ModalityNo. If no row has that key, no row is changed and SaveChanges
                // throws.
                db.wlmodalities.Attach(modality);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(modality, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(modality);
        }

        public ActionResult Delete(int id)
        {
            wlmodality modality = db.wlmodalities.Single(x => x.ModalityNo == id);
             return View(modality);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            wlmodality modality = db.wlmodalities.Single(x => x.ModalityNo == id);
            db.wlmodalities.Remove(modality);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on explicit disposal, not from a finalizer.
            if (disposing) {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
