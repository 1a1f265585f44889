/*
 * An MVC controller for maintaining accounts and an in/out cash book. Reads and writes go through
 * an Entity Framework context, and the two deletes run parameterised SQL over a separate ADO.NET
 * connection. New accounts get the next sequential code. Book entries are created or edited
 * through a GET/POST pair of Expense actions. The list actions filter by an inclusive date range,
 * optionally narrowed by account code or person name, and otherwise show the 50 newest entries by
 * Id. Two JSON actions serve account data to client scripts.
 */
using GalsaRa.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;

namespace GalsaRa.Controllers
{
    public class ExpenseController : Controller
    {
        /// <summary>
        /// This is read when the controller is constructed, so a missing "MyConnection" entry fails
        /// every action, not only the SQL deletes.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// MVC builds a controller per request, so this context and its tracked entities live for a
        /// single request.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        DateTime date = System.DateTime.Now;
        string month = System.DateTime.Now.ToString("M-yyyy");
        public static FinalDistributionDbEntities dbb = new FinalDistributionDbEntities();

        ////////////////////////////// Account /////////////////////////////////
        public ActionResult Account(string msg)
        {
            ViewBag.msg = msg;

            return View(db.TblInOutAccounts.ToList());

        }

        public ActionResult AccountSave(TblInOutAccount model)
        {

            // On an empty table DefaultIfEmpty yields one default element, so Max returns null
            // instead of throwing, and the else branch below starts codes at 1.
            var AccID = db.TblInOutAccounts.DefaultIfEmpty().Max(x => x.AccountCode);
            int AccountID;

            if (AccID.HasValue)
            {
                // Codes continue from the highest existing one, so deleted codes are not reused;
                // for example, existing codes 1, 2 and 5 give 6.
                AccountID = Convert.ToInt32(AccID) + 1;

            }
            else
            {
                AccountID = 1;
            }

            model.AccountCode = AccountID;
            db.TblInOutAccounts.Add(model);
            db.SaveChanges();
            string msg = model.AccountName + " Save Successfully!";
            // The message reaches Account's msg parameter through the query string.
            return RedirectToAction("Account", new { msg = msg });

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int? Id)
        {

            using (SqlConnection Msconn = new SqlConnection(connectionString))
            {
                Msconn.Open();
                SqlCommand cmd = new SqlCommand("Delete From TblInOutAccount Where Id=@Id", Msconn);
                // A null Id is sent as DBNull, and Id = NULL matches no row in SQL, so nothing is
                // deleted.
                cmd.Parameters.AddWithValue("@Id", (object)Id ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                Msconn.Close();
            }
            string msg = "Delete Account Successfully!";
            return RedirectToAction("Account", new { msg = msg });
        }

        /////////////////////////////// Cash register //////////////////////////////////

        public ActionResult Expense(TblInOutBook model, string msg)
        {
            ViewBag.msg = msg;
            // A positive Id loads the stored row for editing; if no row matches, FirstOrDefault
            // gives null and the view receives no model.
            if (model.Id > 0)
            {
                model = db.TblInOutBooks.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                // A new entry form starts with both amounts at zero.
                model.PayIn = 0;
                model.PayOut = 0;
            }
            return View(model);
        }

        [HttpPost]
        public ActionResult Expense(TblInOutBook model)
        {
            string msg;
            if (model.Id > 0)
            {
                // Marking the posted object Modified writes all of its mapped columns, so fields
                // missing from the form are saved as their defaults.
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                msg = "Account: { " + model.AccountName + " }  Name: { " + model.NamePerson + " }  Details: { " + model.Detail + " }  Updated Sucessfully!";
                // Clearing ModelState keeps the returned blank form from redisplaying the values
                // just posted.
                ModelState.Clear();
                model = null;
            }
            else
            {

                db.TblInOutBooks.Add(model);
                db.SaveChanges();
                msg = "Account: { " + model.AccountName + " }  Name: { " + model.NamePerson + " }  Details: { " + model.Detail + " }  Added Sucessfully!";
                ModelState.Clear();
                model = null;
            }
            ViewBag.msg = msg;
            return View();

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteExp(int? ID)
        {

            SqlConnection Msconn = new SqlConnection(connectionString);
            Msconn.Open();
            SqlCommand cmd = new SqlCommand("Delete from TblInOutBook Where Id=@Id", Msconn);
            cmd.Parameters.AddWithValue("@Id", (object)ID ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            Msconn.Close();
            return RedirectToAction("List");
        }

        public ActionResult List(string dt1, string dt2)
        {
           
            List<TblInOutBook> model;
            // Both dates are needed to filter; otherwise the newest 50 entries are shown.
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // parse.
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                // Both bounds are inclusive. A date given without a time parses to midnight, so
                // the end day only matches entries stored at midnight.
                model = db.TblInOutBooks.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                model = db.TblInOutBooks.OrderByDescending(x => x.Id).Take(50).ToList();
            }

            return View(model);
        }

 
        public ActionResult ListReport(int? acc, string dt1, string dt2)
        {
            List<TblInOutBook> model;
            // If the account code or either date is missing, the unfiltered newest 50 are
            // returned.
            if (acc != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                model = db.TblInOutBooks.Where(x => x.AccountCode == acc && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                model = db.TblInOutBooks.OrderByDescending(x => x.Id).Take(50).ToList();
            }
            return View(model);
        }


        public ActionResult NameListReport(string acc, string dt1, string dt2)
        {
            List<TblInOutBook> model;
            // The name must match the whole of NamePerson, ignoring case.
            if (!string.IsNullOrEmpty(acc) && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                model = db.TblInOutBooks.Where(x => x.NamePerson.Equals(acc, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                model = db.TblInOutBooks.OrderByDescending(x => x.Id).Take(50).ToList();
            }
            return View(model);
        }
        public JsonResult getAccount()
        {
            // AllowGet lets these JSON actions answer plain GET requests, which MVC otherwise
            // refuses.
            return Json(db.TblInOutAccounts.ToList(), JsonRequestBehavior.AllowGet);
        }

        public JsonResult getAccountRecord(int? vid)
        {

            // If no account has this code, FirstOrDefault gives null and the response body is JSON
            // null.
            var v = (from x in db.TblInOutAccounts where x.AccountCode == vid select x).FirstOrDefault();
            return Json(v, JsonRequestBehavior.AllowGet);
        }
        
    }
}
