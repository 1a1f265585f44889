/*
 * Handles sales invoices for an MVC front end: JSON endpoints look up and list invoices, customers
 * and vendors, and views render invoice lists and a per-item sales report. Saving an invoice
 * writes the header through the Entity Framework context, upserts its line items, then recomputes
 * the Stock column of TblPurchaseItem for every barcode and batch on the invoice. Deleting an item
 * or a whole invoice first stores the affected rows in Session["ordercart"], removes them, and
 * then runs the same stock recomputation from that session list. The sales report rebuilds
 * Tbl_SaleReport from scratch on each request before the view reads it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using GalsaRa.Models;
using System.Configuration;
namespace GalsaRa.Controllers
{
    public class SaleController : Controller
    {
        /// <summary>
        /// Used only by the raw SqlCommand updates and deletes, which go around the db context
        /// below.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// Each access builds a new context, so every static profile lookup below opens its own
        /// context rather than sharing the instance field db.
        /// </summary>
        public static FinalDistributionDbEntities dbb { get { return new FinalDistributionDbEntities(); } }
        /// <summary>
        /// Per-request context used by the actions; tracked changes are written by each SaveChanges
        /// call.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        DateTime date = DateTime.Now;
        /// <summary>
        /// Month number without a leading zero, a dash, and the four-digit year, captured when the
        /// controller is constructed.
        /// </summary>
        string month = DateTime.Now.ToString("M-yyyy");
        /// <summary>
        /// Reads the Navbar_Name column of the first TblProfiles row; returns null when the table
        /// has no rows. The static methods below follow the same pattern for other profile columns.
        /// </summary>
        public static string Navbar_Name()
        {
            string nav_name = dbb.TblProfiles.Select(x => x.Navbar_Name).FirstOrDefault();
            return (nav_name);
        }
        public static string Dashboard_Name()
        {
            string dash_name = dbb.TblProfiles.Select(x => x.Dashboard_Name).FirstOrDefault();
            return (dash_name);
        }
        public static string Receipt_Name()
        {
            string bill = dbb.TblProfiles.Select(x => x.Receipt_Name).FirstOrDefault();
            return (bill);
        }
        public static string Address()
        {
            string add = dbb.TblProfiles.Select(x => x.Address).FirstOrDefault();
            return (add);
        }
        public static string Mobile()
        {
            string mob = dbb.TblProfiles.Select(x => x.MobileNo).FirstOrDefault();
            return (mob);
        }
        public static string Phone()
        {
            string phn = dbb.TblProfiles.Select(x => x.Phone).FirstOrDefault();
            return (phn);
        }
        public static string SoftwareCompany()
        {
            string comp = dbb.TblProfiles.Select(x => x.Software_Company).FirstOrDefault();
            return (comp);
        }
        public static string CompanyContact()
        {
            string comp = dbb.TblProfiles.Select(x => x.Company_Contact).FirstOrDefault();
            return (comp);
        }
        // GET: Sale
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult getSaleId()
            {
            // Highest SaleID plus one; Convert.ToInt32 turns a null maximum into 0, so with
            // existing ids up to 41 the next id is 42 and with a null maximum it is 1.
            var Id = db.Tbl_SaleInvoice.DefaultIfEmpty().Max(x => x.SaleID);
            int autoid = Convert.ToInt32(Id) + 1;
            return Json(autoid, JsonRequestBehavior.AllowGet);
            }
        public ActionResult getDepartment()
        {
            // Returns only the vendor code and name pairs, not whole vendor rows.
            var data = db.Tbl_Vendor.Select(x => new { x.VCode, x.VendorName }).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvoice()
        {
            // Newest 50 invoices by SaleID, newest first.
            var data = db.Tbl_SaleInvoice.OrderByDescending(x=>x.SaleID).Take(50).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getBalanceInvoice()
        {
            // Invoices whose recorded payment differs from the net total, for example NetTotal 500
            // with Payment 300.
            var data = db.Tbl_SaleInvoice.Where(x=>x.Payment!=x.NetTotal).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getCustomerRecord(int? cid)

        {
            // Returns null as JSON when no customer has this code.
            var e = db.Tbl_Customer.Where(x => x.CCode == cid).FirstOrDefault();
            return Json(e, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvIdNo(int? cid)

        {
            var e = db.Tbl_SaleInvoice.Where(x => x.SaleID == cid).FirstOrDefault();
            return Json(e, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getEditInvoice(int? cid)
        {
            // Looks up by the Id key, not by SaleID like getInvIdNo above.
            var e = db.Tbl_SaleInvoice.Where(x => x.Id == cid).FirstOrDefault();
            return Json(e, JsonRequestBehavior.AllowGet);
        }
        public ActionResult fetchSaleItem(Tbl_SaleInvoiceItem model)
        {
            // Only SaleID from the bound model is used to select the line items.
            var e = db.Tbl_SaleInvoiceItem.Where(x => x.SaleID == model.SaleID).ToList();
            return Json(e, JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            // The tracked entity is removed below, while carts keeps the same row as a list so the
            // stock recomputation can still see its barcode and batch after it is gone.
            Tbl_SaleInvoiceItem objEntity = db.Tbl_SaleInvoiceItem.FirstOrDefault(x => x.Id == ID);
            var carts = db.Tbl_SaleInvoiceItem.Where(x => x.Id == ID).ToList();
           
            if (objEntity != null) db.Tbl_SaleInvoiceItem.Remove(objEntity);
            // Saving before the stock update matters: the recomputation sums Tbl_SaleInvoiceItem
            // quantities, so the deleted row's quantity is no longer subtracted from stock.
            db.SaveChanges();
            Session["ordercart"] = carts;
            UpdateStockAdjustmentModelSessionCart();

            return Json(JsonRequestBehavior.AllowGet);
        }
        public JsonResult SaleSaveInvoice(Tbl_SaleInvoiceItem[] order, Tbl_SaleInvoice model)
        { 
            // If TotalAmt or Payment is null or negative, nothing is saved and the caller still
            // gets an empty JSON string.
            if (model.TotalAmt >= 0 && model.Payment >= 0)
            {
               
                // A positive Id means an existing invoice; the posted model is attached as
                // Modified, so every mapped column is overwritten with the posted values.
                if(model.Id>0)
                {
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                else{
                // New invoice: the posted fields are copied into a fresh entity, leaving Id to be
                // assigned on insert.
                Tbl_SaleInvoice pi = new Tbl_SaleInvoice()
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
                db.Tbl_SaleInvoice.Add(pi);
                db.SaveChanges();
                }
                // Items are written before the stock update because the stock formula counts sale
                // quantities already in Tbl_SaleInvoiceItem.
                UpdateInvoiceItems(order, model);
                UpdateStockAdjustmentModel(order);
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePreviousInvoice(Tbl_SaleInvoice model)
        {
            // Line items are captured before the delete so their barcodes and batches are still
            // known when stock is recomputed afterwards.
            var carts = db.Tbl_SaleInvoiceItem.Where(x => x.SaleID == model.SaleID).ToList();
            Session["ordercart"] = carts;
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            SqlCommand com = new SqlCommand("Delete From Tbl_SaleInvoice Where SaleID=@SaleID", con);
            com.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
            SqlCommand com1 = new SqlCommand("Delete From Tbl_SaleInvoiceItem Where SaleID=@SaleID", con);
            com1.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
            // Both statements share one connection and run in sequence: header first, then its
            // items. No transaction wraps them.
            com.ExecuteNonQuery();
            com1.ExecuteNonQuery();
            con.Close();

            // Runs after both deletes, so the removed sale quantities drop out of the sums and
            // stock rises back accordingly.
            UpdateStockAdjustmentModelSessionCart();
            return Json("", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Upsert keyed on SaleID, Barcode and BatchNo, with the batch compared case-insensitively.
        /// Items already stored for the invoice but missing from order are left untouched.
        /// </summary>
        protected void UpdateInvoiceItems(Tbl_SaleInvoiceItem[] order, Tbl_SaleInvoice model)
        {
            if (order != null)
            {
                foreach (var item in order)
                {
                    var chkcode = db.Tbl_SaleInvoiceItem.Any(x => x.SaleID == item.SaleID && x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase));
                    // Existing line: only SaleRate, Qty, CostTotal and SaleTotal are changed;
                    // Item, Size, Unit and CostRate keep their stored values.
                    if (chkcode == true)
                    {
                        SqlConnection con = new SqlConnection(connectionString);
                        con.Open();
                        SqlCommand com = new SqlCommand("Update Tbl_SaleInvoiceItem Set SaleRate=@SaleRate,Qty=@Qty,CostTotal=@CostTotal,SaleTotal=@SaleTotal Where SaleID=@SaleID AND Barcode=@Barcode AND BatchNo=@BatchNo", con);
                        com.Parameters.AddWithValue("@SaleRate", (object)item.SaleRate ?? DBNull.Value);
                        com.Parameters.AddWithValue("@Qty", (object)item.Qty ?? DBNull.Value);
                        com.Parameters.AddWithValue("@CostTotal", (object)item.CostTotal ?? DBNull.Value);
                        com.Parameters.AddWithValue("@SaleTotal", (object)item.SaleTotal ?? DBNull.Value);
                        com.Parameters.AddWithValue("@SaleID", (object)item.SaleID ?? DBNull.Value);
                        com.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                        com.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                        com.ExecuteNonQuery();
                        con.Close();
                        continue;
                    }
                    // New line: the item's Date comes from the invoice's DDate, which the report
                    // queries later filter on.
                    Tbl_SaleInvoiceItem pi = new Tbl_SaleInvoiceItem()
                    {
                        SaleID = item.SaleID,
                        Barcode  = item.Barcode,
                        BatchNo = item.BatchNo,
                        Item = item.Item,
                        Size = item.Size,
                        Unit = item.Unit,
                        CostRate = item.CostRate,
                        SaleRate = item.SaleRate,
                        Qty = item.Qty,
                        CostTotal = item.CostTotal,
                        SaleTotal = item.SaleTotal,
                        Date=model.DDate
                    };
                    db.Tbl_SaleInvoiceItem.Add(pi);
                    db.SaveChanges();
                     
                }
            }
        }
        /// <summary>
        /// Recomputes stock per barcode and batch as purchase StockInHand plus adjustment StockIn
        /// plus purchase invoice Qty, minus adjustment StockOut and sale invoice Qty.
        /// </summary>
        private void UpdateStockAdjustmentModel(Tbl_SaleInvoiceItem[] order)
        {
            if (order != null)
            {
                foreach (var item in order)
                {
                    decimal? stockin = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);
                    decimal? stockopn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                    decimal? stocko = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
                    decimal? ps = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode  && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                   
                    decimal? os = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode  && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                   
                    // Convert.ToDecimal maps a null sum (no matching rows) to 0. Example: 10 + 2 +
                    // 5 − (1 + 4) = 12.
                    decimal totalpc = Convert.ToDecimal(stockin) + Convert.ToDecimal(stockopn) + Convert.ToDecimal(ps) -

                      (Convert.ToDecimal(stocko) + Convert.ToDecimal(os));

                    SqlConnection con = new SqlConnection(connectionString);
                    con.Open();                                                   
                    // The result is written to every TblPurchaseItem row with this barcode and
                    // batch, using one new connection per order item.
                    SqlCommand com = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", con);
                    com.Parameters.AddWithValue("@Stock", totalpc);
                    com.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                    com.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                    com.ExecuteNonQuery();
                    con.Close();

                }
            }

        }
        /// <summary>
        /// Same stock formula as UpdateStockAdjustmentModel, but it reads its items from
        /// Session["ordercart"], which Delete and DeletePreviousInvoice set immediately before
        /// calling it.
        /// </summary>
        private void UpdateStockAdjustmentModelSessionCart()
        {
            // The session value is cast to a List; it must be set beforehand or the loop below
            // fails.
            List<Tbl_SaleInvoiceItem> order = (List<Tbl_SaleInvoiceItem>)Session["ordercart"];
            foreach (Tbl_SaleInvoiceItem item in order)
            {
                decimal? stockin = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);
                decimal? stockopn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                decimal? stocko = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
                decimal? ps = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                decimal? os = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                decimal totalpc = Convert.ToDecimal(stockin) + Convert.ToDecimal(stockopn) + Convert.ToDecimal(ps) -
                  (Convert.ToDecimal(stocko) + Convert.ToDecimal(os));

                SqlConnection con = new SqlConnection(connectionString);
                con.Open();
                SqlCommand com = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", con);
                com.Parameters.AddWithValue("@Stock", totalpc);
                com.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                com.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                com.ExecuteNonQuery();
                con.Close();
            }
        }
        /// <summary>
        /// Picks a filter from which fields are filled. Code, name and both dates give that
        /// customer's invoices within the range, inclusive. No code or name with both dates gives
        /// all invoices in the range. Code and name with no dates gives all of that customer's
        /// invoices.
        /// </summary>
        public ActionResult SaleList(Tbl_SaleInvoice model)
        {
            List<Tbl_SaleInvoice> obj;
            if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                obj = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase) && x.Date >= model.Date && x.Date <= model.DDate).ToList();

            }
            else if (model.CCode == null && string.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                obj = db.Tbl_SaleInvoice.Where(x => x.Date >= model.Date && x.Date <= model.DDate).ToList();

            }
            else if (model.CCode != null && !string.IsNullOrEmpty(model.CustomerName) && model.Date == null && model.DDate == null)
            {
                obj = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase)).ToList();

            }
            else
            {
                // Any other combination, for example a code with only one date, falls back to the
                // newest 50 invoices.
                obj = db.Tbl_SaleInvoice.OrderByDescending(x=>x.SaleID).Take(50).ToList();
            }
            return Json(obj, JsonRequestBehavior.AllowGet);
        }
        public ActionResult List(string dt1,string dt2)
        {
           List<Tbl_SaleInvoice> tbl_pi ;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                // Parsed with the current culture; text that is not a date raises a
                // FormatException.
                var dts1 = Convert.ToDateTime(dt1);
                var dts2 = Convert.ToDateTime(dt2);
                 // Filters on DDate, inclusive at both ends.
                 tbl_pi = db.Tbl_SaleInvoice.Where(x => x.DDate >= dts1 && x.DDate <= dts2).ToList();
            }
            else
            {
                // Without both dates, 50 rows are taken with no ordering, so which rows appear is
                // up to the database.
                tbl_pi = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(tbl_pi);
        }
        public ActionResult ListReport(int? ccode, string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> tbl_pi;

            // The customer filter applies only together with both dates; otherwise the same
            // unordered 50 rows are returned.
            if (ccode != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                var dts1 = Convert.ToDateTime(dt1);
                var dts2 = Convert.ToDateTime(dt2);
                tbl_pi = db.Tbl_SaleInvoice.Where(x => x.CCode == ccode && x.DDate >= dts1 && x.DDate <= dts2).ToList();
            }
            else
            {
                tbl_pi = db.Tbl_SaleInvoice.Take(50).ToList();
            }
            return View(tbl_pi);
        }
        public ActionResult ExportToExcelReport()
        {
            return View();
        }
        public ActionResult GetExcelData()
        {
            // First 50 invoices without ordering, returned as JSON for the export view.
            List<Tbl_SaleInvoice> model = db.Tbl_SaleInvoice.Take(50).ToList();
            return Json(model, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Rebuilds Tbl_SaleReport with one row per barcode holding the quantity sold in the
        /// period, then renders those rows along with the period's NetTotal sum.
        /// </summary>
        public ActionResult SaleReport(string dt1,string dt2)
        {
            // The report table is emptied first, so rows left by an earlier request never leak
            // into this one.
            DeleteReport();
            List<Tbl_SaleReport> objs;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                ViewBag.fdate = dt1;
                ViewBag.ldate = dt2;
                
                var dts1 = Convert.ToDateTime(dt1);
                var dts2 = Convert.ToDateTime(dt2);
                List<TblPurchaseItem> obj = db.TblPurchaseItems.ToList();
                foreach (var item in obj)
                {
                    // After the clear, a row already exists only when an earlier purchase item in
                    // this loop had the same barcode, such as a second batch.
                    var chk = db.Tbl_SaleReport.Any(x => x.Barcode == item.Barcode);
                    // Summed per barcode across all batches, so a second batch of the same barcode
                    // gets the same total and rewriting Qty changes nothing.
                    var data = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                    if (chk == true)
                    {
                        // A null sum means nothing sold in the range, so the barcode gets no
                        // report row.
                        if (data != null)
                        {
                            SqlConnection con = new SqlConnection(connectionString);
                            con.Open();
                                       
                                            SqlCommand com = new SqlCommand("Update Tbl_SaleReport Set Qty=@Qty Where Barcode=@Barcode", con);
                                            com.Parameters.AddWithValue("@Qty", (object)data ?? DBNull.Value);
                                            com.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                                            com.ExecuteNonQuery();
                            
                                        con.Close();
                        }
                        continue;
                    }
                    if (data != null)
                    {
                        Tbl_SaleReport tbl = new Tbl_SaleReport()
                        {
                            Barcode = item.Barcode,
                            Item = item.Item,
                            Size = item.Size,
                            Unit = item.Unit,
                            CostRate = item.CostRate,
                            SaleRate = item.SaleRate,
                            Qty = data,
                            Date = DateTime.Now,
                        };
                        db.Tbl_SaleReport.Add(tbl);
                        db.SaveChanges();
                    }
                    
                }
                objs = db.Tbl_SaleReport.ToList();
                // Invoice totals are filtered on Date, while item quantities above are filtered on
                // the item Date that comes from the invoice's DDate.
                ViewBag.total = db.Tbl_SaleInvoice.Where(x=> x.Date >= dts1 && x.Date <= dts2).Sum(x => x.NetTotal);
                
            }

            else
            {
                // The round trip through a yyyy-MM-dd string leaves today's date at midnight, so
                // the equality filters match only values stored with no time part.
                string depdt = DateTime.Now.ToString("yyyy-MM-dd");
                var dtVar = Convert.ToDateTime(depdt);
            
                        ViewBag.fdate = DateTime.Now.ToShortDateString();
                ViewBag.ldate = DateTime.Now.ToShortDateString();
                // Fills the table that DeleteReport just cleared, using today's quantities.
                updateToday();
                objs = db.Tbl_SaleReport.ToList();
                ViewBag.total = db.Tbl_SaleInvoice.Where(x => x.Date == dtVar).Sum(x => x.NetTotal);
            }
            
            return View(objs);
        }

        /// <summary>
        /// Same fill as the dated branch of SaleReport, but it matches item Date exactly to today
        /// at midnight instead of a range.
        /// </summary>
        private void updateToday()
        {
            string depdt = DateTime.Now.ToString("yyyy-MM-dd");
            var dtVar = Convert.ToDateTime(depdt);

            List<TblPurchaseItem> obj = db.TblPurchaseItems.ToList();
            foreach (var item in obj)
            {
                var chk = db.Tbl_SaleReport.Any(x => x.Barcode == item.Barcode);
                var data = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.Date == dtVar).Sum(x => x.Qty);
                if (chk == true)
                {
                    if (data != null)
                    {
                        SqlConnection con = new SqlConnection(connectionString);
                        con.Open();

                        SqlCommand com = new SqlCommand("Update Tbl_SaleReport Set Qty=@Qty Where Barcode=@Barcode", con);
                        com.Parameters.AddWithValue("@Qty", (object)data ?? DBNull.Value);
                        com.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                        com.ExecuteNonQuery();

                        con.Close();
                    }
                    continue;
                }
                if (data != null)
                {
                    Tbl_SaleReport tbl = new Tbl_SaleReport()
                    {
                        Barcode = item.Barcode,
                        Item = item.Item,
                        Size = item.Size,
                        Unit = item.Unit,
                        CostRate = item.CostRate,
                        SaleRate = item.SaleRate,
                        Qty = data,
                        Date = DateTime.Now,
                    };
                    db.Tbl_SaleReport.Add(tbl);
                    db.SaveChanges();
                }

            }

        }
        /// <summary>
        /// Deletes every row of Tbl_SaleReport, so all callers share this single table as a scratch
        /// area.
        /// </summary>
        private void DeleteReport()
        {
            
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
                SqlCommand com = new SqlCommand("Delete From Tbl_SaleReport", con);
                com.ExecuteNonQuery();
            con.Close();
        }

    }
}
