/*
 * Lists, shows, creates, edits and deletes TblProfile rows through one context that Dispose
 * releases with the controller. The GET details, edit and delete actions answer a missing id with
 * 400 and an unknown id with 404 before rendering. Posted creates and edits save only when model
 * validation passes and then redirect to Index; otherwise the form is shown again with its errors.
 * Print only renders its view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using GalsaRa.Models;

namespace GalsaRa.Controllers
{
    public class TblProfilesController : Controller
    {
        private FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        public ActionResult Print()
        {
            return View();
        }
        // GET: TblProfiles
        public ActionResult Index()
        {
            return View(db.TblProfiles.ToList());
        }

        // GET: TblProfiles/Details/5
        public ActionResult Details(long? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks up by primary key, returning an entity already tracked by the context
            // before querying the database.
            TblProfile tblProfile = db.TblProfiles.Find(id);
            if (tblProfile == null)
            {
                return HttpNotFound();
            }
            return View(tblProfile);
        }

        // GET: TblProfiles/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: TblProfiles/Create
        // To protect from overposting attacks, enable the specific properties you want to bind to, for 
        // more details see https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Id,Navbar_Name,Dashboard_Name,Receipt_Name,Address,MobileNo,Phone,Details,Software_Company,Company_Contact,Date")] TblProfile tblProfile)
        {
            // Only the fields named in the Bind list are filled from the form; if validation
            // fails, the same values go back to the form.
            if (ModelState.IsValid)
            {
                db.TblProfiles.Add(tblProfile);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(tblProfile);
        }

        // GET: TblProfiles/Edit/5
        public ActionResult Edit(long? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            TblProfile tblProfile = db.TblProfiles.Find(id);
            if (tblProfile == null)
            {
                return HttpNotFound();
            }
            return View(tblProfile);
        }

        // POST: TblProfiles/Edit/5
        // To protect from overposting attacks, enable the specific properties you want to bind to, for 
        // more details see https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Navbar_Name,Dashboard_Name,Receipt_Name,Address,MobileNo,Phone,Details,Software_Company,Company_Contact,Date")] TblProfile tblProfile)
        {
            if (ModelState.IsValid)
            {
                // A Modified state writes every mapped column from this object, including any that
                // the Bind list left at their defaults.
                db.Entry(tblProfile).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(tblProfile);
        }

        // GET: TblProfiles/Delete/5
        public ActionResult Delete(long? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            TblProfile tblProfile = db.TblProfiles.Find(id);
            if (tblProfile == null)
            {
                return HttpNotFound();
            }
            return View(tblProfile);
        }

        // POST: TblProfiles/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(long id)
        {
            // ActionName maps this POST to the Delete URL, since a second Delete(long) method
            // could not sit beside the GET Delete(long?) in C#.
            TblProfile tblProfile = db.TblProfiles.Find(id);
            db.TblProfiles.Remove(tblProfile);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Releases the context when MVC disposes the controller at the end of the request.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
