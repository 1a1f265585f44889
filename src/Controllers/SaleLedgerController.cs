/*
 * Serves sale invoices, their ledger copies and customer records to the client, mostly as JSON,
 * and offers a few report views. Reads and most writes go through the Entity Framework context
 * held by each controller instance. Deletes and several balance updates run raw parameterized SQL
 * on separate connections, outside that context. Saving a ledger invoice writes the header first
 * and then each item row, with each save committed on its own. A failure partway through therefore
 * leaves the rows already saved in place.
 */
using GalsaRa.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.Data;

namespace GalsaRa.Controllers
{
    public class SaleLedgerController : Controller
    {
        public static FinalDistributionDbEntities dbb = new FinalDistributionDbEntities();
        /// <summary>
        /// Read when the controller is built, so a missing "MyConnection" entry fails construction
        /// before any action runs; every raw SQL command in this class opens its own connection
        /// with it.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// One context per controller instance; entities that actions attach or add are tracked
        /// here until that action's SaveChanges.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        DateTime date = DateTime.Now;
        string month = DateTime.Now.ToString("M-yyyy");

        public ActionResult Index()
        {
            return View();
        }
       
        public ActionResult getSaleId()
        {
            // Proposes the next invoice number from the highest SaleID, e.g. a maximum of 41 gives
            // 42. If the query yields null, Convert.ToInt32 turns it into 0, so the first number
            // is 1. The value is not reserved, so two clients reading it at the same time get the
            // same number.
            var i = (from x in db.Tbl_SaleInvoice.DefaultIfEmpty() select x.SaleID).Max();
            int Result = Convert.ToInt32(i) + 1;
            return Json(Result, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getDepartment()
        {
            var d = db.Tbl_Vendor.Select(x => new { x.VCode, x.VendorName }).ToList();
            return Json(d, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getInvoice()
        {
            // Newest first by SaleID, with all invoices returned in one list.
            var d = db.Tbl_SaleInvoice.OrderByDescending(u => u.SaleID).ToList();
            return Json(d, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getBalanceInvoice()
        {
            // Invoices where the recorded payment differs from the net total, i.e. not settled to
            // the exact amount.
            var d = db.Tbl_SaleInvoice.Where(u => u.Payment != u.NetTotal).ToList();
            return Json(d, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getCustomerRecord(int? cid)
        {
            // Looks up by customer code; a null or unknown cid yields null, which is sent back as
            // JSON.
            var a = db.Tbl_Customer.Where(x => x.CCode == cid).FirstOrDefault();
            return Json(a, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvIdNo(int? cid)
        {
            // Matches on the invoice number (SaleID), whereas getEditInvoice matches on the row
            // key Id.
            var a = db.Tbl_SaleInvoice.Where(x => x.SaleID == cid).FirstOrDefault();
            return Json(a, JsonRequestBehavior.AllowGet);
        }
        public JsonResult getEditInvoice(int? vid)
        {
            var a = db.Tbl_SaleInvoice.Where(x => x.Id == vid).FirstOrDefault();
            return Json(a, JsonRequestBehavior.AllowGet);
        }
        public ActionResult fetchSaleItem(Tbl_SaleInvoiceItem model)
        {
            // Only SaleID is read from the posted model; the rows come from the Marbel item table,
            // not from the model's own type.
            var result = db.Tbl_SaleInvoiceItemMarbel.Where(x => x.SaleID == model.SaleID).ToList();
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            // When no row has this Id, nothing is removed and SaveChanges runs with no pending
            // changes.
            Tbl_SaleInvoiceItemMarbel res = db.Tbl_SaleInvoiceItemMarbel.Where(x => x.Id == ID).FirstOrDefault();
            if (res != null) db.Tbl_SaleInvoiceItemMarbel.Remove(res);
            db.SaveChanges();
            return Json(JsonRequestBehavior.AllowGet);
        }
        public JsonResult SaleSaveInvoice(Tbl_SaleInvoiceItemMarbelLedger[] order, Tbl_SaleInvoiceLedger model)
        {
            // A positive Id means the header already exists. Marking the posted object Modified
            // writes every mapped column from the client's values, including ones the form left
            // empty.
            if (model.Id > 0)
            {
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            else
            {
                // A new header copies only the listed fields, so Id and any property not named
                // here keep the values of a fresh entity.
                Tbl_SaleInvoiceLedger result = new Tbl_SaleInvoiceLedger()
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
                    Total = model.Total,
                    Paid = model.Paid,
                    Balance = model.Balance,
                    Payment = model.Payment,
                    NetBalance = model.NetBalance,
                    Date = model.Date,
                    ITime = model.ITime,
                };
                db.Tbl_SaleInvoiceLedger.Add(result);
                db.SaveChanges();
            }
            // Items are saved after the header in both branches, even when order is null or empty,
            // which UpdateInvoiceItems simply skips.
            UpdateInvoiceItems(order);
            return Json("", JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePreviousInvoice(Tbl_SaleInvoice model)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Both deletes filter on SaleID alone, removing the header and all item rows of
                // that invoice number. A null SaleID is sent as DBNull, and SaleID = NULL is not
                // true for any row, so nothing is deleted.
                SqlCommand cmd = new SqlCommand("Delete From Tbl_SaleInvoiceLedger Where SaleID=@SaleID", conn);
                cmd.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                SqlCommand cmdd = new SqlCommand("Delete From Tbl_SaleInvoiceItemMarbelLedger Where SaleID=@SaleID", conn);
                cmdd.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                // The two commands run one after the other without a transaction, so an error in
                // the item delete leaves the header already removed.
                cmd.ExecuteNonQuery();
                cmdd.ExecuteNonQuery();
                conn.Close();
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }

        protected void UpdateInvoiceItems(Tbl_SaleInvoiceItemMarbelLedger[] order)
        {
            if (order != null && order.Count() > 0)
            {
                foreach (Tbl_SaleInvoiceItemMarbelLedger item in order)
                {
                    // A row counts as existing only if Id, SaleID and Barcode all match. If any of
                    // them differs, for example an item whose barcode changed, the posted item is
                    // inserted as a new row instead of updating the old one.
                    bool existing = db.Tbl_SaleInvoiceItemMarbelLedger.Any(x => x.Id == item.Id && x.SaleID == item.SaleID && x.Barcode == item.Barcode);

                    if (existing)
                    {
                        // Attaches the posted item and marks every column changed. It saves per
                        // item, so earlier items stay stored if a later one fails.
                        db.Entry(item).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                    else
                    {
                        db.Tbl_SaleInvoiceItemMarbelLedger.Add(item);
                        db.SaveChanges();
                    }
                }
            }
        }
        private void UpdateStockAdjustmentModel(Tbl_SaleInvoiceItem[] order)
        {
            foreach (Tbl_SaleInvoiceItem item in order)
            {
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockIn);
                var stockout = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockOut);
                var purchaseitemqty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                var saleItemQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                decimal Total = Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseitemqty) - (Convert.ToDecimal(stockout) + Convert.ToDecimal(saleItemQty));
                SqlConnection cons = new SqlConnection(connectionString);
                cons.Open();
                SqlCommand cmd1 = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode", cons);
                cmd1.Parameters.AddWithValue("@Stock", Total);
                cmd1.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                cmd1.ExecuteNonQuery();
                cons.Close();
            }
        }
        private void UpdateStockAdjustmentModelSessionCart()
        {
            var d = (List<Tbl_SaleInvoiceItem>)Session["ordercart"];
            foreach (var item in d)
            {
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockIn);
                var stockout = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode).Sum(x => x.StockOut);
                var purchaseitemqty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                var saleItemQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode).Sum(x => x.Qty);
                decimal Total = Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseitemqty) - (Convert.ToDecimal(stockout) + Convert.ToDecimal(saleItemQty));
                SqlConnection cons = new SqlConnection(connectionString);
                cons.Open();
                SqlCommand cmd1 = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode", cons);
                cmd1.Parameters.AddWithValue("@Stock", Total);
                cmd1.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                cmd1.ExecuteNonQuery();
                cons.Close();
            }
        }
        protected void updateBook(Tbl_SaleInvoice model)
        {
            // Keeps one customer book entry per SaleID: update it if present, otherwise create it.
            // The book's Debit holds the invoice's Payment and its Credit holds TotalAmt.
            bool existing = db.Tbl_CustomerBook.Any(x => x.SaleID == model.SaleID);

            if (existing)
            {
                SqlConnection cons = new SqlConnection(connectionString);
                cons.Open();
                // The SQL update changes only Debit and Credit, so customer, company, gate pass
                // and date keep the values from when the entry was first created.
                SqlCommand cmd = new SqlCommand("Update Tbl_CustomerBook Set Debit=@Debit,Credit=@Credit Where SaleID=@SaleID", cons);
                cmd.Parameters.AddWithValue("@Debit", (object)model.Payment ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Credit", (object)model.TotalAmt ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                cons.Close();
            }
            else
            {
                Tbl_CustomerBook result = new Tbl_CustomerBook()
                {
                    SaleID = model.SaleID,
                    CCode = model.CCode,
                    Customer = model.CustomerName,
                    Company = model.Company,
                    GatePass = model.GatePass,
                    Debit = model.Payment,
                    Credit = model.TotalAmt,
                    Date = model.Date,
                };
                db.Tbl_CustomerBook.Add(result);
                db.SaveChanges();
            }
        }
        protected void updateCustomer(Tbl_SaleInvoice model)
        {
            // Sums all book entries for this customer code and name. A sum over no rows comes back
            // null and Convert.ToDecimal turns it into 0.
            var debit = db.Tbl_CustomerBook.Where(x => x.CCode == model.CCode && (x.Customer.Equals(model.CustomerName))).Sum(x => x.Debit);
            var credit = db.Tbl_CustomerBook.Where(x => x.CCode == model.CCode && (x.Customer.Equals(model.CustomerName))).Sum(x => x.Credit);
            var dr = Convert.ToDecimal(debit);
            var cr = Convert.ToDecimal(credit);
            // Balance is credit minus debit, e.g. 5000 invoiced and 3000 paid gives 2000 still
            // owed; the customer row is overwritten with these three totals.
            var balance = cr - dr;
            SqlConnection cons = new SqlConnection(connectionString);
            cons.Open();
            SqlCommand cmd = new SqlCommand("Update Tbl_Customer Set Debit=@Debit,Credit=@Credit"
                                         + ",Balance=@Balance Where CCode=@CCode AND CustomerName=@CustomerName", cons);
            cmd.Parameters.AddWithValue("@Debit", dr);
            cmd.Parameters.AddWithValue("@Credit", cr);
            cmd.Parameters.AddWithValue("@Balance", balance);
            cmd.Parameters.AddWithValue("@CCode", (object)model.CCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@CustomerName", (object)model.CustomerName ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            cons.Close();
        }
        public ActionResult SaleList(Tbl_SaleInvoice model)
        {
            List<Tbl_SaleInvoiceLedger> q;
            // Picks a filter by which inputs are present: code, name and both dates; only both
            // dates; or only code and name. The date bounds are inclusive. Any other mix, such as
            // a code with an empty name or a single date, falls to the last branch.
            if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                q = db.Tbl_SaleInvoiceLedger.Where(x => x.CCode == model.CCode && (x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase)) && x.Date >= model.Date && x.Date <= model.DDate).ToList();
            }
            else if (model.CCode == null && string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                q = db.Tbl_SaleInvoiceLedger.Where(x => x.Date >= model.Date && x.Date <= model.DDate).ToList();
            }
            else if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date == null && model.DDate == null)
            {
                q = db.Tbl_SaleInvoiceLedger.Where(x => x.CCode == model.CCode && (x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase))).ToList();
            }
            else
            {
                // Fallback returns the 50 ledger invoices with the highest SaleID.
                q = db.Tbl_SaleInvoiceLedger.OrderByDescending(x => x.SaleID).Take(50).ToList();
            }
            return Json(q, JsonRequestBehavior.AllowGet);
        }
        public ActionResult List(string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> q;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                // Parsed with the server's current culture, so a string in another format or one
                // that cannot be read throws instead of being ignored.
                DateTime dts1 = System.Convert.ToDateTime(dt1);
                DateTime dts2 = System.Convert.ToDateTime(dt2);
                // Both bounds are inclusive. A bare date parses to midnight, so dt2 = the 5th
                // excludes invoices later on the 5th if Date carries a time.
                q = db.Tbl_SaleInvoice.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                // Without both dates the view gets 50 invoices with no ordering, so which 50 is up
                // to the database.
                q = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(q);
        }
        public ActionResult ListReport(int? ccode, string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> q;
            // The customer filter applies only together with both dates; a code alone still yields
            // the unfiltered 50.
            if (ccode != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = System.Convert.ToDateTime(dt1);
                DateTime dts2 = System.Convert.ToDateTime(dt2);
                q = db.Tbl_SaleInvoice.Where(x => x.CCode == ccode && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                q = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(q);
        }
        public ActionResult ExportToExcelReport()
        {
            return View();
        }
        public ActionResult GetExcelData()
        {
            // Same unordered 50 invoices as the list fallback, sent as JSON for the export page to
            // build its sheet from.
            var q = db.Tbl_SaleInvoice.Take(50).ToList();
            return Json(q, JsonRequestBehavior.AllowGet);
        }
    }
}
