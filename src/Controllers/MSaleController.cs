/*
 * Runs the sales-invoice screens of an ASP.NET MVC app: most actions read invoices, customers,
 * vendors or item rows through the Entity Framework context `db` and return them as JSON or to a
 * view. Saving goes through SaleSaveInvoice, which inserts or updates the invoice header and then
 * hands the posted item rows to UpdateInvoiceItems. Other writes use raw ADO.NET commands on
 * `connectionString` alongside the context. These cover deleting a whole invoice, recomputing
 * stock per barcode, and keeping a per-sale customer ledger and the customer totals derived from
 * it in step.
 */
using GalsaRa.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Configuration;

namespace GalsaRa.Controllers
{
    public class MSaleController : Controller
    {
        /// <summary>
        /// Looked up by name when each controller instance is created; if no "MyConnection" entry
        /// exists, construction fails with a NullReferenceException.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// One context per controller instance; every query and SaveChanges in the actions below
        /// goes through it.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        DateTime date = System.DateTime.Now;
        /// <summary>
        /// Month number without padding, a dash, then the four-digit year, fixed when the
        /// controller is built.
        /// </summary>
        string month = System.DateTime.Now.ToString("M-yyyy");
        /// <summary>
        /// Static, so this single context is shared by every instance of the controller rather than
        /// created per request.
        /// </summary>
        public static FinalDistributionDbEntities dbb = new FinalDistributionDbEntities();
        // GET: MSale
        public ActionResult Index()
        {
            return View();
        }
        //FetchData
        public ActionResult getSaleId()
        {
            // Reads the highest stored SaleID; if the query yields null, as on an empty table,
            // Convert.ToInt32 turns it into 0.
            var getId = db.Tbl_SaleInvoice.DefaultIfEmpty().Max(x => x.SaleID);
            // Proposed next number for the form, e.g. a highest SaleID of 41 gives 42 and a null
            // result gives 1; nothing is reserved, so two open forms can get the same value.
            int newid = Convert.ToInt32(getId) + 1;
            return Json(newid, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getDepartment()
        {
            var dt = db.Tbl_Vendor.Select(x => new { x.VCode, x.VendorName }).ToList();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvoice()
        {
            var dt = db.Tbl_SaleInvoice.OrderByDescending(x => x.SaleID).Take(50).ToList();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getBalanceInvoice()
        {
            // An invoice counts as outstanding when the amount paid differs from its net total,
            // whether under- or over-paid.
            var dt = db.Tbl_SaleInvoice.Where(x => x.Payment != x.NetTotal).ToList();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getCustomerRecord(int? cid)
        {
            // FirstOrDefault means an unknown or null code serializes as JSON null rather than
            // failing.
            var dt = db.Tbl_Customer.Where(x => x.CCode == cid).FirstOrDefault();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvIdNo(int? cid)
        {
            var dt = db.Tbl_SaleInvoice.Where(x => x.SaleID == cid).FirstOrDefault();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public JsonResult getEditInvoice(int? vid)
        {
            var dt = db.Tbl_SaleInvoice.Where(x => x.Id == vid).FirstOrDefault();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        public ActionResult fetchSaleItem(Tbl_SaleInvoiceItem model)
        {
            // Only the SaleID of the posted model is used to pick the item rows.
            var dt = db.Tbl_SaleInvoiceItemMarbel.Where(x => x.SaleID == model.SaleID).ToList();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        //Delete
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            var result = db.Tbl_SaleInvoiceItemMarbel.Where(x => x.Id == ID).FirstOrDefault();
            // A missing Id is not an error; SaveChanges then runs with nothing pending and the
            // call still returns normally.
            if (result != null) db.Tbl_SaleInvoiceItemMarbel.Remove(result);
            db.SaveChanges();
            return Json(JsonRequestBehavior.AllowGet);
        }
        //Save Table
        public JsonResult SaleSaveInvoice(Tbl_SaleInvoiceItemMarbel[] order, Tbl_SaleInvoice model)
        {
            // Invoices with a net total of zero or below are ignored entirely, item rows included,
            // and the caller still gets an empty-string response.
            if (model.NetTotal > 0)
            {
                // A positive Id marks an existing header: attaching it as Modified writes every
                // mapped column from the posted values.
                if (model.Id > 0)
                {
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                else
                {
                    // A new header is built field by field so that Id stays at its default and is
                    // left to the database to assign.
                    Tbl_SaleInvoice model1 = new Tbl_SaleInvoice()
                    {
                        SaleID = model.SaleID,
                        CCode = model.CCode,
                        CustomerName = model.CustomerName,
                        Company = model.Company,
                        Name = model.Name,
                        Contact = model.Contact,
                        GatePass = model.GatePass,
                        VehicleNo = model.VehicleNo,
                        ReceivedBy = model.ReceivedBy,
                        PayReceivedBy = model.PayReceivedBy,
                        CostAmt = model.CostAmt,
                        SaleAmt = model.SaleAmt,
                        Discount = model.Discount,
                        TotalAmt = model.TotalAmt,
                        Charges = model.Charges,
                        NetTotal = model.NetTotal,
                        Payment = model.Payment,
                        Date = model.Date,
                        DDate = model.DDate,
                        ITime = model.ITime
                    };
                    db.Tbl_SaleInvoice.Add(model1);
                    db.SaveChanges();
                }
                // Items are saved after the header and keep the SaleID they were posted with;
                // nothing here links them to the header's key.
                UpdateInvoiceItems(order);
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePreviousInvoice(Tbl_SaleInvoice model)
        {
            using (SqlConnection _con = new SqlConnection(connectionString))
            {
                _con.Open();
                // Header and item rows are removed by SaleID with two separate commands on one
                // connection, header first; no transaction spans them.
                SqlCommand _cmd = new SqlCommand("Delete From Tbl_SaleInvoice Where SaleID=@SaleID", _con);
                // A null SaleID is sent as DBNull, and since a comparison with NULL is not true in
                // SQL, neither delete then matches any row.
                _cmd.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                SqlCommand _cmd1 = new SqlCommand("Delete From Tbl_SaleInvoiceItemMarbel Where SaleID=@SaleID", _con);
                _cmd1.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                _cmd.ExecuteNonQuery();
                _cmd1.ExecuteNonQuery();
                _con.Close();
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }
        // Save Invoice Items
        protected void UpdateInvoiceItems(Tbl_SaleInvoiceItemMarbel[] order)
        {
            // A null or empty array means there is nothing to save.
            if (order != null && order.Count() > 0)
            {
                foreach (var item in order)
                {
                    // A row is treated as existing only when Id, SaleID and Barcode all match; any
                    // mismatch sends the item down the insert path.
                    bool itemExists = db.Tbl_SaleInvoiceItemMarbel.Any(x => x.Id == item.Id && x.SaleID == item.SaleID && x.Barcode == item.Barcode);
                    if (itemExists)
                    {
                        db.Entry(item).State = System.Data.Entity.EntityState.Modified;
                        // Saving per item means rows before a failing one stay committed.
                        db.SaveChanges();
                    }
                    else
                    {
                        db.Tbl_SaleInvoiceItemMarbel.Add(item);
                        db.SaveChanges();
                    }
                }
            }
        }
        private void UpdateStockAdjustmentModel(Tbl_SaleInvoiceItem[] order)
        {
            foreach (var item in order)
            {
                // Stock per barcode is rebuilt from all sources each time rather than adjusted by
                // the current sale's quantity.
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockOut);
                var purchaseQty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                var saleQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                // Incoming sources minus outgoing ones, e.g. 10 in hand + 2 adjusted in + 5
                // purchased − (1 adjusted out + 4 sold) = 12.
                decimal stock = (Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseQty)) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(saleQty));
                SqlConnection _con = new SqlConnection(connectionString);
                _con.Open();
                // Sets the same computed stock on every purchase-item row carrying this barcode.
                SqlCommand _cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode", _con);
                _cmd.Parameters.AddWithValue("@Stock", stock);
                _cmd.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                _cmd.ExecuteNonQuery();
                _con.Close();
            }
        }
        private void UpdateStockAdjustmentModelSessionCart()
        {
            // If the session holds no "ordercart" list, the cast gives null and the foreach throws
            // a NullReferenceException.
            List<Tbl_SaleInvoiceItem> cart_list = (List<Tbl_SaleInvoiceItem>)Session["ordercart"];
            foreach (var item in cart_list)
            {
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockOut);
                var purchaseQty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                var saleQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                // Same formula as UpdateStockAdjustmentModel, applied to the session cart's items
                // instead of a posted array.
                decimal stock = (Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseQty)) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(saleQty));
                SqlConnection _con = new SqlConnection(connectionString);
                _con.Open();
                SqlCommand _cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode", _con);
                _cmd.Parameters.AddWithValue("@Stock", stock);
                _cmd.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                _cmd.ExecuteNonQuery();
                _con.Close();
            }
        }
        //Invoice Book
        protected void updateBook(Tbl_SaleInvoice model)
        {
            // The ledger keeps at most one row per SaleID from this method: an existing one is
            // overwritten and a missing one is inserted.
            bool itemExists = db.Tbl_CustomerBook.Any(x => x.SaleID == model.SaleID);
            if (itemExists)
            {
                SqlConnection _con = new SqlConnection(connectionString);
                _con.Open();
                SqlCommand _cmd = new SqlCommand("Update Tbl_CustomerBook Set Debit=@Debit,Credit=@Credit Where SaleID=@SaleID", _con);
                // Payment goes to Debit and TotalAmt to Credit; TotalAmt is the pre-charges
                // amount, not NetTotal.
                _cmd.Parameters.AddWithValue("@Debit", (object)model.Payment ?? DBNull.Value);
                _cmd.Parameters.AddWithValue("@Credit", (object)model.TotalAmt ?? DBNull.Value);
                _cmd.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                _cmd.ExecuteNonQuery();
                _con.Close();
            }
            else
            {
                Tbl_CustomerBook model1 = new Tbl_CustomerBook()
                {
                    SaleID = model.SaleID,
                    CCode = model.CCode,
                    Customer = model.CustomerName,
                    Company = model.Company,
                    GatePass = model.GatePass,
                    Debit = model.Payment,
                    Credit = model.TotalAmt,
                    Date = model.Date
                };
                db.Tbl_CustomerBook.Add(model1);
                db.SaveChanges();
            }
        }
        //Customer
        protected void updateCustomer(Tbl_SaleInvoice model)
        {
            decimal cred,deb,balan;
            // Totals come from every ledger row matching both the code and the exact customer
            // name, so they must be recomputed after updateBook for the new sale to count.
            deb = Convert.ToDecimal((from us in db.Tbl_CustomerBook where us.CCode == model.CCode && us.Customer.Equals(model.CustomerName) select us.Debit).Sum());
            cred = Convert.ToDecimal((from us in db.Tbl_CustomerBook where us.CCode == model.CCode && us.Customer.Equals(model.CustomerName) select us.Credit).Sum());
            // Balance is what remains unpaid, e.g. credit 500 and debit 300 leave 200.
            balan = cred - deb;
            SqlConnection _con = new SqlConnection(connectionString);
            _con.Open();
            // Only customer rows matching both code and name are updated; a renamed customer
            // matches nothing.
            SqlCommand _cmd = new SqlCommand("Update Tbl_Customer Set Debit=@Debit,Credit=@Credit,Balance=@Balance Where CCode=@CCode AND CustomerName=@CustomerName", _con);
            _cmd.Parameters.AddWithValue("@Debit", deb);
            _cmd.Parameters.AddWithValue("@Credit", cred);
            _cmd.Parameters.AddWithValue("@Balance", balan);
            _cmd.Parameters.AddWithValue("@CCode", (object)model.CCode ?? DBNull.Value);
            _cmd.Parameters.AddWithValue("@CustomerName", (object)model.CustomerName ?? DBNull.Value);
            _cmd.ExecuteNonQuery();
            _con.Close();
        }
        //Fetch DistInvoice
        public ActionResult SaleList(Tbl_SaleInvoice model)
        {
            List<Tbl_SaleInvoice> dt;
            // The branch depends on which filters are filled; a mix not listed below, such as a
            // code without a name, falls through to the latest 50 invoices.
            if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                // Both date ends are inclusive, and the name is compared case-insensitively.
                dt = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase) && x.Date >= model.Date && x.Date <= model.DDate).ToList();
            }
            else if (model.CCode == null && string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                dt = db.Tbl_SaleInvoice.Where(x => x.Date >= model.Date && x.Date <= model.DDate).ToList();
            }
            else if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date == null && model.DDate == null)
            {
                dt = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }
            else
            {
                dt = db.Tbl_SaleInvoice.OrderByDescending(x => x.SaleID).Take(50).ToList();
            }
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Both dates must be given to filter; otherwise up to 50 invoices are shown.
        /// </summary>
        public ActionResult List(string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> dt;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                // Parsed with the server's current culture; text it cannot read throws a
                // FormatException.
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                dt = db.Tbl_SaleInvoice.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                // Take with no OrderBy leaves the choice and order of the 50 rows to the database.
                dt = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(dt);
        }
        public ActionResult ListReport(int? ccode, string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> dt;
            // The customer and date filter applies only when all three arguments are supplied; any
            // missing one shows the unfiltered first 50.
            if (ccode != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                dt = db.Tbl_SaleInvoice.Where(x => x.CCode == ccode && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                dt = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(dt);
        }
        //Excel
        public ActionResult ExportToExcelReport()
        {
            return View();
        }
        public ActionResult GetExcelData()
        {
            // Same unordered 50-row sample as List, returned as JSON for the export page to build
            // its sheet from.
            List<Tbl_SaleInvoice> dt = db.Tbl_SaleInvoice.Take(50).ToList();
            return Json(dt, JsonRequestBehavior.AllowGet);
        }
    }
}
