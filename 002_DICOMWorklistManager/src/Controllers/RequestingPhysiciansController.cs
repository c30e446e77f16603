/*
 * Handles listing, viewing, adding, editing and deleting wlrequestingphysicians rows by their
 * ReqNo key. Every action works through one worklistEntities context held for the controller's
 * lifetime. Reads call ToList or Single and pass the result to a view. Posts validate the bound
 * model, change the context, save, and redirect to Index. Deletion needs two requests: a GET that
 * shows the row and a POST that removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.Data.Entity;

namespace DICOMWorklistManager.Controllers
{
    public class RequestingPhysiciansController : Controller
    {
        private worklistEntities db = new worklistEntities();

        public ActionResult Index()
        {
            // Materializing with ToList keeps the database query inside the action, before the
            // context is disposed.
            return View(db.wlrequestingphysicians.ToList());
        }

        public ActionResult Details(int id)
        {
            // An id with no matching ReqNo makes Single throw, so Details never renders a null
            // model.
            wlrequestingphysician reqPhysician = db.wlrequestingphysicians.Single(x => x.ReqNo == id);
            return View(reqPhysician);
        }

        public ActionResult Create()
        {
            var view = new wlrequestingphysician();
            return View(view);
        }

        [HttpPost]
        public ActionResult Create(wlrequestingphysician reqPhysician)
        {
            // Only a model that bound and validated without errors is inserted; otherwise the form
            // is shown again with the entered data.
            if (ModelState.IsValid) {
                db.wlrequestingphysicians.Add(reqPhysician);
                db.SaveChanges();                
                return RedirectToAction("Index");
            }
            return View(reqPhysician);
        }

        public ActionResult Edit(int id)
        {
            wlrequestingphysician reqPhysician = db.wlrequestingphysicians.Single(x => x.ReqNo == id);
            return View(reqPhysician);
        }

        [HttpPost]
        public ActionResult Edit(wlrequestingphysician reqPhysician)
        {
            if (ModelState.IsValid) {
                // The posted ReqNo decides which row is updated, and every mapped column is
                // overwritten with the posted values.
                db.wlrequestingphysicians.Attach(reqPhysician);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(reqPhysician, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(reqPhysician);
        }

        public ActionResult Delete(int id)
        {
            wlrequestingphysician reqPhysician = db.wlrequestingphysicians.Single(x => x.ReqNo == id);
            return View(reqPhysician);
        }

        /// <summary>
        /// Named DeleteConfirmed because a second Delete(int) would clash with the GET method;
        /// ActionName routes POSTs for Delete here.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            wlrequestingphysician reqPhysician = db.wlrequestingphysicians.Single(x => x.ReqNo == id);
            db.wlrequestingphysicians.Remove(reqPhysician);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                db.Dispose();
            }
            // The base controller disposal runs after the context is released.
            base.Dispose(disposing);
        }
    }
}
