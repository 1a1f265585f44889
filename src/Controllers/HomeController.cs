/*
 * Handles sign-in, a dashboard of stock and vendor totals, and management of user registrations.
 * Login checks the posted password against the stored hash, then puts the username and role in
 * both Session and a "userInfo" cookie. Home, EditReg's post and Reg_Delete check the session
 * before acting, and Home also needs the cookie. Raw SqlConnection queries and the Entity
 * Framework context db are mixed, and both read the same Tbl_Register table. Logout expires the
 * cookie, so Home sends the user back to Login.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using GalsaRa.Models;
using System.Data.SqlClient;
using System.Data;

namespace GalsaRa.Controllers
{
    public class HomeController : Controller
    {

        /// <summary>
        /// These fields are set once per controller instance, so the date strings reflect the
        /// moment the controller was created.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        /// <summary>
        /// This MM/dd/yyyy text is what Registration stores in Tbl_Register.Date.
        /// </summary>
        string date = System.DateTime.Now.ToString("MM/dd/yyyy");
        /// <summary>
        /// The ISO form is parsed back into a DateTime at midnight in Home, for the day-based
        /// dashboard filters.
        /// </summary>
        string cdate = System.DateTime.Now.ToString("yyyy-MM-dd");
        string month = System.DateTime.Now.ToString("MM/yyyy");
        // GET: Home
        public ActionResult Index()
        {

            return View();
        }

        public ActionResult Login()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Login(Tbl_Register model)
        {

            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            SqlDataAdapter adapter = new SqlDataAdapter("select Username,Password from Tbl_Register where Username=@Username", conn);
            // A null username is sent as an empty string, so the query runs and simply finds no
            // row.
            adapter.SelectCommand.Parameters.AddWithValue("@Username", model.Username ?? "");

            DataTable d1 = new DataTable();
            adapter.Fill(d1);
            conn.Close();

            // Each matching row's stored hash is verified against the typed password, and a null
            // password is checked as "". A row whose Password is DBNull is not a string and is
            // skipped. With no rows, Any returns false and the error message is shown.
            if (d1.Rows.Cast<DataRow>().Any(x => x["Password"] is string hash && Crypto.VerifyHashedPassword(hash, model.Password ?? "")))

            {
                Session["user"] = model.Username;
                // The role is read separately through Entity Framework. If no row is found, it is
                // null and is stored that way in the session and cookie.
                string Role = db.Tbl_Register.Where(x => x.Username == model.Username).Select(x => x.Role).FirstOrDefault();
                Session["role"] = Role;
                HttpCookie cookie = new HttpCookie("userInfo");
                cookie["UserName"] = model.Username;
                cookie["role"] = Role;
                Response.Cookies.Add(cookie);
                cookie.Expires = DateTime.Now.AddDays(20);
                return RedirectToAction("Home");
            }

            else
            {
                ViewBag.msg = "Invalid Username or Password";
            }

            return View();
        }
        public ActionResult Home()
        {
            // These three cache settings make the browser refetch the page rather than show a
            // stored copy, so the session check below runs again after logout.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            var cookie = Request.Cookies["userInfo"];
            if (cookie == null || Session["user"] == null)
            {
                 return RedirectToAction("Login", "Home");
            }
          
            
            // For example, "2024-03-05" becomes 05 March 00:00. The equality filters below
            // therefore only match Date values that carry no time part.
            DateTime dts1 = Convert.ToDateTime(cdate);
            ViewBag.products = db.TblPurchaseItems.Count();
            ViewBag.lls = db.TblPurchaseItems.Count(X => X.Stock <= 5);
            ViewBag.stockp = db.TblStockAdjustments.Count(X => X.StockIn > 0);
            ViewBag.stockm = db.TblStockAdjustments.Count(X => X.StockOut > 0);
            ViewBag.todayInv = db.Tbl_PurchaseInvoice.Count(x => (x.Date == dts1) );
            // Credit totals today's invoiced amount and Debit totals today's payments to vendors.
            ViewBag.Invtamt = db.Tbl_VendorBook.Where(x => (x.Date == dts1)).Sum(x => x.Credit);
            ViewBag.Invtpay = db.Tbl_VendorBook.Where(x => (x.Date == dts1)).Sum(x => x.Debit);
            // Outstanding for the day is credit minus debit, for example 500 − 200 = 300. If a sum
            // comes back null, Convert.ToDecimal reads it as 0.
            ViewBag.totaltcustbal = Convert.ToDecimal(ViewBag.Invtamt) - Convert.ToDecimal(ViewBag.Invtpay);
            ViewBag.totalcust = db.Tbl_Vendor.Count();
            ViewBag.totalpro = db.TblPurchaseItems.Count();

            return View();
        }
        public ActionResult Registration()
        {
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            ModelState.Clear();
            return View();
        }
        [HttpPost]
        public ActionResult Registration(Tbl_Register model)
        {
            // An anonymous user may register only while Tbl_Register is empty. This lets the first
            // account be created; after that, a signed-in session is required.
            if (Session["user"] == null && db.Tbl_Register.Any())
            {
                return RedirectToAction("Login");
            }
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            SqlDataAdapter adapter = new SqlDataAdapter("select Username from Tbl_Register where Username=@Username",conn);
            adapter.SelectCommand.Parameters.AddWithValue("@Username", model.Username ?? "");

            DataTable d1 = new DataTable();
            adapter.Fill(d1);
            conn.Close();

            // A duplicate username is rejected before model validation runs, so the user sees the
            // duplicate message instead of validation errors.
            if (d1.Rows.Count > 0)

            {
                ViewBag.msg = "This Record Already Exist";
            }
            else
            { 

            if (ModelState.IsValid)
                {

                    Tbl_Register obj = new Tbl_Register();
                    obj.Username = model.Username;
                    // Only a salted hash from Crypto.HashPassword is stored. This is the format
                    // Login's VerifyHashedPassword expects.
                    obj.Password = model.Password == null ? null : Crypto.HashPassword(model.Password);
                    obj.CNIC = model.CNIC;
                    obj.Mobile = model.Mobile;
                    obj.Address = model.Address;
                    obj.Date = date;
                    obj.Role = model.Role;
                    obj.Salary = model.Salary;
                     db.Tbl_Register.Add(obj);
                     db.SaveChanges();
                     ModelState.Clear();
                       return RedirectToAction("Reg_Details");

                    
                }
                else
                {
                    ViewBag.msg = "Username,Password And Role must be required";
                }
            }

            return View();

        }


        public ActionResult Reg_Details()
        {

            return View(db.Tbl_Register.ToList());

        }
        public ActionResult EditReg(int? id)
        {
            // Returns null to the view when no row has that id or the id is missing.
            return View(db.Tbl_Register.Where(x => x.Id == id).FirstOrDefault());
        }
        [HttpPost]
        public ActionResult EditReg(int? id, Tbl_Register model)
        {
            if (Session["user"] == null)
            {
                return RedirectToAction("Login");
            }

            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand("update Tbl_Register set Username=@Username,Password=@Password,CNIC=@CNIC,Mobile=@Mobile,Address=@Address,Role=@Role where Id=@Id",conn);
            cmd.Parameters.AddWithValue("@Username", (object)model.Username ?? "");
            // A blank password keeps the existing stored hash, or "" if no row matches the id. A
            // new password is hashed the same way Registration hashes it.
            cmd.Parameters.AddWithValue("@Password", string.IsNullOrEmpty(model.Password) ? db.Tbl_Register.Where(x => x.Id == id).Select(x => x.Password).FirstOrDefault() ?? "" : Crypto.HashPassword(model.Password));
            cmd.Parameters.AddWithValue("@CNIC", (object)model.CNIC ?? "");
            cmd.Parameters.AddWithValue("@Mobile", (object)model.Mobile ?? "");
            cmd.Parameters.AddWithValue("@Address", (object)model.Address ?? "");
            cmd.Parameters.AddWithValue("@Role", (object)model.Role ?? "");
            // A null id becomes SQL NULL, and Id=NULL matches no row, so nothing is updated.
            cmd.Parameters.AddWithValue("@Id", (object)id ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            conn.Close();

            return RedirectToAction("Reg_Details");

        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Reg_Delete(int? id)
        {

            // A null id makes id > 0 false, so no lookup happens. The delete also needs a
            // signed-in session and a valid anti-forgery token.
            if (id > 0 && Session["user"] != null)
            {
                Tbl_Register obj = db.Tbl_Register.Where(x => x.Id == id).FirstOrDefault();
                if (obj != null) 
                {
                    // Marking the loaded entity Deleted makes SaveChanges issue the DELETE for
                    // that row.
                    db.Entry(obj).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

            }
            return RedirectToAction("Reg_Details");

        }




        public ActionResult Logout()
        {

            // A fresh cookie with the same name and a past expiry replaces the browser's
            // "userInfo" cookie. Home then finds no cookie and redirects to Login.
            var cookie = new HttpCookie("userInfo");
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
            if (cookie != null)
            {

                //remove all cookie values
                cookie.Expires = DateTime.Now.AddDays(-1);
                Response.Cookies.Add(cookie);
                cookie = null;
            }
            return RedirectToAction("Login", "Home");
        }
        public ActionResult Check()
        {
            return View();
        }
    }
}
