/*
 * Records expense entries and serves expense reports and account lookups over the
 * FinalDistributionDbEntities context. A posted new expense is saved as two rows, FirstAdd then
 * SecondAdd. A posted edit overwrites one row, and Delete removes a row by Id with a direct SQL
 * command before redirecting to ExpenseReport. The report actions filter by an inclusive date
 * range, with or without an account, or fall back to the 50 newest rows. The get* actions return
 * account and account-head data as JSON.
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
    public class TblExpenseController : Controller
    {
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        string date = DateTime.Now.ToString("MM-dd-yyyy");
        string month = DateTime.Now.ToString("MM-yyyy");
        /// <summary>
        /// Used only by Delete, which deletes through ADO.NET rather than the context.
        /// </summary>
        private string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        
        // GET: TblExpense
        public ActionResult Index(TblExpense model)
        {
            // A bound Id above zero opens that stored row for editing, otherwise the bound model
            // renders as a new-entry form; FirstOrDefault gives null when no row has that Id.
            if (model.Id > 0)
            {
                model = db.TblExpenses.Where(x => x.Id == model.Id).FirstOrDefault();
            }
          
            return View(model);
         
          
        }

        [HttpPost]

        public ActionResult Index(TblExpense model, int? id)
        {
            string msg = "";

            // An Id above zero marks an edit: the whole posted entity is attached as Modified, so
            // every mapped column takes the posted value.
            if (model.Id > 0)
            {
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                msg = "Account: { " + model.AccountName + " }  Name: { " + model.Name + " }  Details: { " + model.Details + " }  Updated Sucessfully!";


                // Clearing ModelState and returning View() with no model makes the form render
                // empty instead of echoing the posted values.
                ModelState.Clear();
                model = null;
            }
            else
            {

                // Order matters: SecondAdd rewrites the same object that FirstAdd has just saved.
                FirstAdd(model);
                SecondAdd(model);
                // This reads the fields after SecondAdd swapped them, so "Account" shows the
                // chosen head's name and "Name" and "Details" are unchanged.
                msg = "Account: { " + model.AccountName + " }  Name: { " + model.Name + " }  Details: { " + model.Details + " }  Added Sucessfully!";


                ModelState.Clear();
                model = null;
            }

            ViewBag.msg = msg;


            return View();
        }

        /// <summary>
        /// Saves the entry as a debit against the chosen account by forcing Credit to 0.
        /// </summary>
        public void FirstAdd(TblExpense model)
        {
            model.Credit = 0;
            db.TblExpenses.Add(model);
            db.SaveChanges();
        }

        /// <summary>
        /// Saves the mirror entry by swapping account and head and moving the debit to credit; with
        /// AccountNo 10, AccountHeadNo 3 and Debit 500, FirstAdd stores 10/3 with Debit 500, Credit
        /// 0, and this stores 3/10 with Debit 0, Credit 500.
        /// </summary>
        public void SecondAdd(TblExpense model)
        {
            var accountNo = model.AccountNo; var accountName = model.AccountName;
            model.AccountNo = model.AccountHeadNo;
            model.AccountName = model.AccountHeadName;
            model.AccountHeadNo = accountNo;
            model.AccountHeadName = accountName;
            model.Credit = model.Debit;
            model.Debit = 0;
            db.TblExpenses.Add(model);
            db.SaveChanges();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int? ID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {

                con.Open();
                SqlCommand cmd = new SqlCommand("Delete from TblExpense Where Id=@Id", con);
                // A null ID is sent as SQL NULL, and Id=NULL matches no row, so nothing is
                // deleted.
                cmd.Parameters.AddWithValue("@Id", (object)ID ?? DBNull.Value);
                cmd.ExecuteNonQuery();


                con.Close();
            }
            return RedirectToAction("ExpenseReport");
        }

        public ActionResult ExpenseReport(string dt1, string dt2)
        {
            List<TblExpense> expenses = new List<TblExpense>();

            // Both dates are needed to filter; Convert.ToDateTime parses them with the current
            // culture and throws on text it cannot read, and both ends of the range are inclusive.
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);


                expenses = (from x in db.TblExpenses
                                where (x.Date >= dts1 && x.Date <= dts2)
                                select x).ToList();
            }
            else
            {
                // Without a full range the view gets the 50 rows with the highest Id.
                expenses = (from x in db.TblExpenses
                                select x).OrderByDescending(x => x.Id).Take(50).ToList();
            }

            return View(expenses);
        }

        public ActionResult ExpenseAccountReport(int? acc, string dt1, string dt2)
        {
            List<TblExpense> expenses = new List<TblExpense>();

            // Like ExpenseReport but acc must also be given and is matched against AccountNo; if
            // any of the three is missing, the 50 newest rows of all accounts are shown.
            if (acc != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);


                expenses = (from x in db.TblExpenses
                                where (x.AccountNo == acc && x.Date >= dts1 && x.Date <= dts2)
                                select x).ToList();
            }
            else
            {
                expenses = (from x in db.TblExpenses
                                select x).OrderByDescending(x => x.Id).Take(50).ToList();
            }

            return View(expenses);
        }

        /// <summary>
        /// The arguments are not used; the view renders with no model.
        /// </summary>
        public ActionResult ExpenseAccountReportView(int? acc, string dt1, string dt2)
        {
            return View();
        }

        /// <summary>
        /// AllowGet lets the entry form fetch these lists with a plain GET request.
        /// </summary>
        public JsonResult getAccount()
        {
            var accounts = db.TblAccounts.ToList();

            return Json(accounts, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getAccountHead()
        {
            var heads = db.Tbl_AccountsHead.ToList();

            return Json(heads, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getAccountRecord(int? vid)
        {
            // vid is matched against AccountNo, and a missing account comes back as JSON null.
            var record = db.TblAccounts.Where(x => x.AccountNo == vid).FirstOrDefault();
            return Json(record, JsonRequestBehavior.AllowGet);

        }

        public JsonResult getAccountHeadRecord(int? vid)
        {

            // Account heads are looked up by Code, not by Id.
            var record = db.Tbl_AccountsHead.Where(x => x.Code == vid).FirstOrDefault();
            return Json(record, JsonRequestBehavior.AllowGet);

        }
    }
}
