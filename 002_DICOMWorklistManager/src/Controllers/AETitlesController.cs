/*
 * Provides list, details, create, edit and delete pages for the wlaetitles table, all reading or
 * writing through one worklistEntities context owned by the controller. GET actions load a row by
 * AENo and hand it to a view. POST actions validate the bound model, save, and redirect to Index.
 * Deletion takes two requests: Delete shows the row, and the POST under the same action name
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace DICOMWorklistManager.Controllers
{
    public class AETitlesController : Controller
    {
        /// <summary>
        /// One context per controller instance. MVC makes a controller per request, so tracked
        /// entities never outlive the request, and Dispose below releases the context.
        /// </summary>
        private worklistEntities db = new worklistEntities();
        
        public ViewResult Index()
        {
            // ToList runs the query now, so the view enumerates a list rather than a query on a
            // context that is disposed once the request ends.
            return View(db.wlaetitles.ToList());
        }

        public ViewResult Details(int id)
        {
            // Single throws if no row, or more than one row, has this AENo, so an unknown id ends
            // in an error rather than an empty page.
            wlaetitle aetitle = db.wlaetitles.Single(x => x.AENo == id);
            return View(aetitle);
        }
        
        public ActionResult Create()
        {
            var view = new wlaetitle();
            return View(view);
        } 

        [HttpPost]
        public ActionResult Create(wlaetitle aetitle)
        {
            if (ModelState.IsValid) {
                db.wlaetitles.Add(aetitle);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }
            return View(aetitle);
        }
        
        public ActionResult Edit(int id)
        {
            wlaetitle aetitle = db.wlaetitles.Single(x => x.AENo == id);
            return View(aetitle);
        }

        [HttpPost]
        public ActionResult Edit(wlaetitle aetitle)
        {
            if (ModelState.IsValid) {
                // Attach plus the Modified state makes SaveChanges update every mapped column of
                // the row whose key is the posted AENo, without reading it first. Properties the
                // form did not post are written with whatever the binder left in them.
                db.wlaetitles.Attach(aetitle);
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(aetitle, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(aetitle);
        }

        public ActionResult Delete(int id)
        {
            wlaetitle aetitle = db.wlaetitles.Single(x => x.AENo == id);
             return View(aetitle);
        }

        /// <summary>
        /// The POST shares its URL with the GET Delete through ActionName, because two methods
        /// named Delete that each take one int could not coexist.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            wlaetitle aetitle = db.wlaetitles.Single(x => x.AENo == id);
            db.wlaetitles.Remove(aetitle);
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
