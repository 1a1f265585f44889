/*
 * Creates, edits, lists and marks payment records as received. The GET Index shows either a stored
 * row or an empty form, and the POST Index inserts or updates through the Entity Framework
 * context, then redirects back with a message. Update skips the context and sets Status to 1 with
 * parameterized SQL, then returns to ShareList.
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
    public class PaymentController : Controller
    {
        string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        string date = DateTime.Now.ToString("MM/dd/yyyy");
        string month = DateTime.Now.ToString("MM/yyyy");
        // GET: Payment
        public ActionResult Index(Tbl_Payment model, string msg)
        {
            // An Id of 0 or less means a blank form for a new payment; otherwise the stored row
            // replaces the bound model, which becomes null if no row matches.
            if (model.Id > 0)
            {
                model = (from x in db.Tbl_Payment where x.Id == model.Id select x).FirstOrDefault();
            }
            ViewBag.msg = msg;
            return View(model);
        }
        [HttpPost]
        public ActionResult Index(Tbl_Payment model, int? id)
        {
            string text = "";
            if (model.Id > 0)
            {
                model.Date = DateTime.Now;
                // Marking the entity Modified writes every mapped column of the posted model back
                // to the row.
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                ModelState.Clear();
                text = "Payment Update Successfully";
            }
            else
            {
                // New payments start at Status 0; Update later sets it to 1.
                model.Status = 0;
                model.Date = DateTime.Now;
                db.Tbl_Payment.Add(model);
                db.SaveChanges();
                ModelState.Clear();
                text = "Payment Save Successfully";
            }
            // The redirect keeps a browser refresh from repeating the save, and the message
            // reaches the GET action through the query string.
            return RedirectToAction("Index", new { msg = text });
        }
        public ActionResult List()
        {
            var data = db.Tbl_Payment.OrderByDescending(x => x.Id).ToList();
            return View(data);
        }
        public ActionResult ShareList()
        {
            var data = db.Tbl_Payment.OrderByDescending(x => x.Id).ToList();
            return View(data);
        }
        public ActionResult Update(int? Id)
        {
            int received = 1;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                SqlCommand com = new SqlCommand("Update Tbl_Payment Set Status=@Status Where Id=@Id", con);
                com.Parameters.AddWithValue("@Status", received);
                // A null Id is sent as DBNull, and because SQL treats Id = NULL as never true, no
                // row is updated.
                com.Parameters.AddWithValue("@Id", Id.HasValue ? (object)Id.Value : DBNull.Value);
                com.ExecuteNonQuery();
                con.Close();
            }
            return RedirectToAction("ShareList");
        }
    }
}
