/*
 * Manages vendors and their ledger ("vendor book") entries and keeps each vendor's Debit, Credit
 * and Balance in step with that ledger. Creating a vendor proposes the next VCode and rejects
 * duplicate names or mobile numbers, and a new vendor starts with zero totals. Every ledger
 * insert, edit or delete ends with updateVendor, which re-sums the vendor's book rows and writes
 * the totals back with a direct SQL update. VendorBookList filters the ledger by vendor code and
 * date range.
 */
using GalsaRa.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace GalsaRa.Controllers
{
    public class VendorController : Controller
    {
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        string date = DateTime.Now.ToString("MM/dd/yyyy");
        string month = DateTime.Now.ToString("MM/yyyy");
        /// <summary>
        /// Used by updateVendor, which updates Tbl_Vendor through ADO.NET instead of the context.
        /// </summary>
        private string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// Returns all vendors as JSON to GET callers.
        /// </summary>
        public ActionResult getVendor()
        {
            var vendors = db.Tbl_Vendor.ToList();

            return Json(vendors, JsonRequestBehavior.AllowGet);
        }
        // GET: Vendor
        public ActionResult Index()
        {
            return View(db.Tbl_Vendor.ToList());
        }

        //VENDOR

        public ActionResult Create(Tbl_Vendor model)
        {
            // A bound Id above zero loads that vendor for editing; FirstOrDefault gives null if
            // none matches.
            if (model.Id > 0)
            {
                model = db.Tbl_Vendor.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                // Proposes the next code as the highest existing VCode plus one, so a top code of
                // 41 yields 42; if the query yields null, Convert.ToInt32 gives 0 and the first
                // code is 1.
                var vcode = (from x in db.Tbl_Vendor.DefaultIfEmpty() select x.VCode).Max();
                model.VCode = Convert.ToInt32(vcode) + 1;
            }
            return View(model);

        }


        [HttpPost]

        public ActionResult Create(Tbl_Vendor model, int? Id)
        {
            string msg = "";

            if (model.Id > 0)
            {
                // Edits skip the duplicate checks and overwrite every mapped column, totals
                // included, with the posted values.
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                ModelState.Clear();
                msg = "Vendor updated successfully!";


            }
            else
            {
                // The name is checked first, then the mobile number; the first match found stops
                // the save and sets the message.
                bool exists = db.Tbl_Vendor.Any(x => x.VendorName.Equals(model.VendorName, StringComparison.InvariantCultureIgnoreCase));

                if (exists == false)
                {
                    bool mobileExists = db.Tbl_Vendor.Any(x => x.Mobile.Equals(model.Mobile, StringComparison.InvariantCultureIgnoreCase));

                    if (mobileExists == false)
                    {
                        // Only identifying fields are copied; totals start at 0 and are later set
                        // by updateVendor from the vendor's book rows.
                        var record = new Tbl_Vendor()
                        {
                            VCode = model.VCode,
                            VendorName = model.VendorName,
                            FactoryName = model.FactoryName,
                            Mobile = model.Mobile,
                         
                            Address = model.Address,
                            Debit = 0,
                            Credit = 0,
                            Balance = 0
                          

                        };
                        db.Tbl_Vendor.Add(record);
                        db.SaveChanges();

                        // Redirecting after the save keeps a browser refresh from posting again;
                        // TempData carries the message across the redirect.
                        ModelState.Clear();
                        model = null;
                        msg = "Vendor Created successfully!";
                        TempData["msg"] = msg;

                        return RedirectToAction("Create");
                    }
                    else
                    {
                        msg = "Mobile No. is already exist!";
                    }
                }
                else
                {
                    msg = "Vendor name is already exist!";
                }
            }
            // The update and duplicate paths render an empty form with the message in ViewBag.
            ViewBag.msg = msg;
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(Tbl_Vendor model)
        {
            Tbl_Vendor entry = db.Tbl_Vendor.Find(model.Id);
            // A missing vendor is skipped, and SaveChanges then runs with nothing to save.
            if (entry != null) db.Tbl_Vendor.Remove(entry);
            db.SaveChanges();
            return RedirectToAction("Index");
        }


        //VENDOR BOOK
        /////////////////VENDOR BOOK/////////////////////

        public ActionResult VendorBook(Tbl_VendorBook model)
        {
            if (model.Id > 0)
            {
                model = db.Tbl_VendorBook.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                // New entries open with both amounts at 0.
                model.Debit = 0;
                model.Credit = 0;
            }
            return View(model);
        }


        [HttpPost]

        public ActionResult VendorBook(Tbl_VendorBook model, int? id)
        {

            if (model.Id > 0)
            {
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();


            }
            else
            {
                // A manual entry is saved with POID 0 and the posted vendor, narration, amounts
                // and date.
                var record = new Tbl_VendorBook()
                {
                    POID = 0,
                    VCode = model.VCode,
                    VendorName = model.VendorName,
                    Factory = model.Factory,
                    GatePass = model.GatePass,
                    Narrations = model.Narrations,
                    Debit = model.Debit,
                    Credit = model.Credit,
                    Date = model.Date

                };
                db.Tbl_VendorBook.Add(record);
                db.SaveChanges();
            }

            // Runs after SaveChanges so the sums include the entry just added or edited.
            updateVendor(model);

            ModelState.Clear();
            model = null;


            return View();
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult VendorBookD(Tbl_VendorBook model)
        {

            Tbl_VendorBook entry = db.Tbl_VendorBook.Find(model.Id);
            if (entry != null) db.Tbl_VendorBook.Remove(entry);
            db.SaveChanges();


            // The totals are recomputed from the VCode and VendorName in the posted form, not from
            // the deleted row, so the form must post both.
            updateVendor(model);
            return RedirectToAction("VendorBookList");
        }

        protected void updateVendor(Tbl_VendorBook model)
        {
            // Sums every book row for this code and name; Balance is credit minus debit, so
            // credits of 1000 and debits of 400 give 600.
            var debit = db.Tbl_VendorBook.Where(x => x.VCode == model.VCode && x.VendorName.Equals(model.VendorName)).Sum(x => x.Debit);
            var credit = db.Tbl_VendorBook.Where(x => x.VCode == model.VCode && x.VendorName.Equals(model.VendorName)).Sum(x => x.Credit);
            // Convert.ToDecimal turns a null sum into 0.
            decimal deb = Convert.ToDecimal(debit);
            decimal cre = Convert.ToDecimal(credit);
            decimal bal = cre - deb;


            using (SqlConnection con = new SqlConnection(connectionString))
            {

                con.Open();
                // The vendor row is matched on both VCode and VendorName, so a row whose name
                // differs from the book entry's keeps its old totals.
                SqlCommand cmd = new SqlCommand("Update Tbl_Vendor Set Debit=@Debit,Credit=@Credit,Balance=@Balance Where VCode=@VCode AND VendorName=@VendorName", con);
                cmd.Parameters.AddWithValue("@Debit", deb);
                cmd.Parameters.AddWithValue("@Credit", cre);
                cmd.Parameters.AddWithValue("@Balance", bal);
                cmd.Parameters.AddWithValue("@VCode", (object)model.VCode ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@VendorName", (object)model.VendorName ?? DBNull.Value);
                cmd.ExecuteNonQuery();


                con.Close();
            }


        }

        public ActionResult VendorBookList(string dt1, string dt2, int? code)
        {
            List<Tbl_VendorBook> Book = new List<Tbl_VendorBook>();

            // A null code makes code > 0 false, so the filter needs a code as well as both dates;
            // the date range is inclusive.
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2) && code > 0)
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                Book = (from x in db.Tbl_VendorBook
                        where (x.VCode == code && x.Date >= dts1 && x.Date <= dts2)
                        select x).ToList();
            }
            else
            {
                // Without a filter, the view gets 50 book rows with no ordering applied.
                Book = (from x in db.Tbl_VendorBook.Take(50) select x).ToList();
            }

            return View(Book);
        }
    }
}
