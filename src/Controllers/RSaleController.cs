/*
 * Serves sale invoices to a client as JSON, and a few server-rendered lists and reports. A save
 * goes through SaleSaveInvoice, which writes the invoice header and then runs UpdateInvoiceItems,
 * UpdateStockAdjustmentModel, updateBook and updateCustomer in that order. Each of those steps
 * reads rows written by the step before it. The two delete actions first put the affected items in
 * Session["ordercart"], then remove rows, then call UpdateStockAdjustmentModelSessionCart to
 * recompute stock for those barcodes and batches. Reads and inserts go through the Entity
 * Framework context `db`, while most updates and deletes run as raw ADO.NET commands on
 * `connectionString`. The sale report deletes Tbl_SaleReport and rebuilds it from purchase items
 * and sales quantities.
 */
using GalsaRa.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace GalsaRa.Controllers
{
    /// <summary>
    /// MVC creates a new controller for each request, so the `db` context and the fields below are
    /// not shared between requests.
    /// </summary>
    public class RSaleController : Controller
    {

        /// <summary>
        /// Read when the controller is constructed; if the "MyConnection" entry is absent, the
        /// indexer returns null and construction throws a NullReferenceException.
        /// </summary>
        private string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// Raw SqlCommand updates elsewhere bypass this context, so entities it has already loaded
        /// are not refreshed by them.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        public static FinalDistributionDbEntities dbb = new FinalDistributionDbEntities();
        DateTime date = DateTime.Now;
        string month = DateTime.Now.ToString("M-yyyy");

        // GET: RSale
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult getSaleId()
        {
            // Convert.ToInt32 turns a null maximum into 0, so an empty table gives 1 and a highest
            // SaleID of 41 gives 42. The number is only computed here and is not reserved in the
            // table.
            var id = db.Tbl_SaleInvoice.DefaultIfEmpty().Max(x => x.SaleID);
            var cid = Convert.ToInt32(id) + 1;
            return Json(cid, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getDepartment()
        {

            // Projects only the vendor code and name, so the JSON carries two fields per vendor.
            var list = (from dept in db.Tbl_Vendor
                        select new { dept.VCode, dept.VendorName }).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);

        }
        public ActionResult getInvoice()
        {
            // Returns the 50 invoices with the highest SaleID, newest first.
            var list = db.Tbl_SaleInvoice.OrderByDescending(x => x.SaleID).Take(50).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getBalanceInvoice()
        {
            // Selects invoices whose Payment differs from NetTotal, which covers both partly paid
            // and overpaid invoices.
            var list = db.Tbl_SaleInvoice.Where(x => x.Payment != x.NetTotal).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        // Customer auto-complete code
        public ActionResult getCustomerRecord(int? cid)
        {
            // FirstOrDefault yields null when no customer has this CCode, and that null is sent as
            // the JSON body.
            var record = db.Tbl_Customer.Where(x => x.CCode == cid).FirstOrDefault();
            return Json(record, JsonRequestBehavior.AllowGet);
        }
        public ActionResult getInvIdNo(int? cid)
        {
            // Matches on the business number SaleID, unlike getEditInvoice, which matches on the
            // primary key Id.
            var record = db.Tbl_SaleInvoice.Where(x => x.SaleID == cid).FirstOrDefault();
            return Json(record, JsonRequestBehavior.AllowGet);
        }
        public JsonResult getEditInvoice(int? cid)
        {
            // Looks up by primary key Id; the result's Id is what SaleSaveInvoice uses to choose
            // between updating and inserting.
            var record = db.Tbl_SaleInvoice.Where(x => x.Id == cid).FirstOrDefault();
            return Json(record, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult fetchSaleItem(Tbl_SaleInvoiceItem model)
        {
            // Only SaleID is read from the posted model; every item line of that invoice is
            // returned.
            List<Tbl_SaleInvoiceItem> list = db.Tbl_SaleInvoiceItem.Where(x => x.SaleID == model.SaleID).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            // The row is read twice: the tracked entity is removed, and the separate list keeps
            // its Barcode and BatchNo for the stock recompute after deletion.
            var table = db.Tbl_SaleInvoiceItem.Where(x => x.Id == ID).FirstOrDefault();
            List<Tbl_SaleInvoiceItem> r = db.Tbl_SaleInvoiceItem.Where(x => x.Id == ID).ToList();
            // An unknown ID leaves the list empty, so SaveChanges has nothing to remove and no
            // stock is recomputed.
            if (table != null) db.Tbl_SaleInvoiceItem.Remove(table);
            db.SaveChanges();
            // The session cart must be set before the recompute, because
            // UpdateStockAdjustmentModelSessionCart reads its items from there.
            Session["ordercart"] = r;
            UpdateStockAdjustmentModelSessionCart();
            return Json(JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public JsonResult SaleSaveInvoice(Tbl_SaleInvoiceItem[] order, Tbl_SaleInvoice model, string paymode)
        {
            // Nothing is written unless NetTotal is above zero. A null or zero total still returns
            // the same empty JSON as a successful save.
            if (model.NetTotal > 0)
            {
                // An Id above 0 marks an existing invoice. Attaching it as Modified overwrites
                // every column with the posted values.
                if (model.Id > 0)
                {
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                else
                {
                    // A new entity is built so the database generates Id. The posted `model` keeps
                    // Id 0, and the later steps use only its SaleID, CCode and other fields.
                    var r = new Tbl_SaleInvoice()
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

                    db.Tbl_SaleInvoice.Add(r);
                    db.SaveChanges();
                }
                // Order matters: stock sums every sale item, so the items must be saved first.
                // updateCustomer sums the customer book, so updateBook must run before it.
                UpdateInvoiceItems(order, model);
                UpdateStockAdjustmentModel(order);
                updateBook(model, paymode);
                updateCustomer(model);
            }

            return Json("", JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePreviousInvoice(Tbl_SaleInvoice model)
        {
            // The items are captured before the deletes so their barcodes and batches are still
            // known when stock is recomputed.
            List<Tbl_SaleInvoiceItem> r = db.Tbl_SaleInvoiceItem.Where(x => x.SaleID == model.SaleID).ToList();
            Session["ordercart"] = r;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                // The header, its items and its customer book rows are all removed by SaleID, as
                // three separate statements on one connection without a shared transaction.
                SqlCommand delete = new SqlCommand("Delete From Tbl_SaleInvoice Where SaleID=@SaleID", con);
                delete.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                SqlCommand delete2 = new SqlCommand("Delete From Tbl_SaleInvoiceItem Where SaleID=@SaleID", con);
                delete2.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                SqlCommand delete3 = new SqlCommand("Delete From Tbl_CustomerBook Where SaleID=@SaleID", con);
                delete3.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                delete.ExecuteNonQuery();
                delete2.ExecuteNonQuery();
                delete3.ExecuteNonQuery(); con.Close();
            }

            // Once the deleted items no longer appear in Tbl_SaleInvoiceItem, their quantities
            // stop being subtracted, so stock for each affected batch goes back up.
            UpdateStockAdjustmentModelSessionCart();

            // Customer totals are recomputed only when a positive customer code and a non-empty
            // name were posted; with the book rows gone, that customer's sums drop by this
            // invoice.
            if (model.CCode > 0 && !String.IsNullOrEmpty(model.CustomerName))
            {
                updateCustomer(model);
            }

            return Json("", JsonRequestBehavior.AllowGet);

        }
        /// <summary>
        /// Upserts each posted line, keyed on SaleID, Barcode and BatchNo. Stored lines that are
        /// missing from `order` are left as they are; single lines are removed through Delete.
        /// </summary>
        protected void UpdateInvoiceItems(Tbl_SaleInvoiceItem[] order, Tbl_SaleInvoice model)
        {
            // A null or empty order is skipped, and the invoice header stays saved.
            if (order != null && order.Count() > 0)
            {
                foreach (var item in order)
                {
                    bool isExist = db.Tbl_SaleInvoiceItem.Any(x => x.SaleID == item.SaleID && x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase));
                    // An existing line gets only SaleRate, Qty, CostTotal and SaleTotal updated.
                    // Item, Size, Unit, CostRate and Date keep their stored values.
                    if (isExist == true)
                    {
                        SqlConnection con = new SqlConnection(connectionString);
                        con.Open();
                        SqlCommand command3 = new SqlCommand("Update Tbl_SaleInvoiceItem Set SaleRate=@SaleRate,Qty=@Qty,CostTotal=@CostTotal,SaleTotal=@SaleTotal Where SaleID=@SaleID AND Barcode=@Barcode AND BatchNo=@BatchNo", con);
                        command3.Parameters.AddWithValue("@SaleRate", (object)item.SaleRate ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@Qty", (object)item.Qty ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@CostTotal", (object)item.CostTotal ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@SaleTotal", (object)item.SaleTotal ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@SaleID", (object)item.SaleID ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                        command3.ExecuteNonQuery();
                        con.Close();
                    }
                    else
                    {
                        // A new line takes its Date from the invoice header and not from the
                        // posted item.
                        var r = new Tbl_SaleInvoiceItem()
                        {
                            SaleID = item.SaleID,
                            Barcode = item.Barcode,
                            BatchNo = item.BatchNo,
                            Item = item.Item,
                            Size = item.Size,
                            Unit = item.Unit,
                            CostRate = item.CostRate,
                            SaleRate = item.SaleRate,
                            Qty = item.Qty,
                            CostTotal = item.CostTotal,
                            SaleTotal = item.SaleTotal,
                            Date = model.Date,

                        };

                        db.Tbl_SaleInvoiceItem.Add(r);
                        // Saved one line at a time, so lines added before a failing line stay in
                        // the database.
                        db.SaveChanges();

                    }

                }

            }

        }
        /// <summary>
        /// Recomputes stock for each posted barcode and batch from every movement table, rather
        /// than subtracting only this sale's quantity.
        /// </summary>
        private void UpdateStockAdjustmentModel(Tbl_SaleInvoiceItem[] order)
        {
            // A null order is replaced by an empty array, so the loop simply does nothing.
            foreach (var item in order ?? new Tbl_SaleInvoiceItem[0])
            {
                // Each sum covers all rows for the barcode and batch. A null sum becomes 0 through
                // Convert.ToDecimal below.
                var totalpurchaseqty = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);

                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);

                var purchaseitem = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                // Counts every invoice's quantity for this batch, including lines saved moments
                // ago by UpdateInvoiceItems.
                var itemsales = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                // Stock = stock in hand + adjustments in + purchase-invoice quantity −
                // (adjustments out + all sold quantity); for example, 100 + 5 + 20 − (2 + 30) =
                // 93.
                var total = Convert.ToDecimal(totalpurchaseqty) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseitem) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(itemsales));
                SqlConnection saleStock = new SqlConnection(connectionString);
                saleStock.Open();
                // Every TblPurchaseItem row with this barcode and batch receives the same
                // recomputed figure.
                SqlCommand command12 = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", saleStock);
                command12.Parameters.AddWithValue("@Stock", total);
                command12.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                command12.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                command12.ExecuteNonQuery();
                saleStock.Close();
            }
        }
        /// <summary>
        /// Same calculation as UpdateStockAdjustmentModel, but the items come from the session cart
        /// set by Delete or DeletePreviousInvoice.
        /// </summary>
        private void UpdateStockAdjustmentModelSessionCart()
        {
            // If the session has no cart, `r` is null and the foreach throws a
            // NullReferenceException. Both callers set the cart first, and nothing here clears it.
            var r = (List<Tbl_SaleInvoiceItem>)Session["ordercart"];
            foreach (var item in r)
            {
                var totalpurchaseqty = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);

                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);

                var purchaseitem = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                var itemsales = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                var total = Convert.ToDecimal(totalpurchaseqty) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseitem) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(itemsales));
                SqlConnection saleStock = new SqlConnection(connectionString);
                saleStock.Open();
                SqlCommand command12 = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", saleStock);
                command12.Parameters.AddWithValue("@Stock", total);
                command12.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                command12.Parameters.AddWithValue("@BatchNo", (object)item.BatchNo ?? DBNull.Value);
                command12.ExecuteNonQuery();
                saleStock.Close();
            }
        }

        /// <summary>
        /// Writes one customer book entry per SaleID, using TotalAmt. The paymode must be exactly
        /// "Debit" or "Credit" (case-sensitive); any other value, including null, writes nothing.
        /// </summary>
        protected void updateBook(Tbl_SaleInvoice model, string paymode)
        {
            decimal debit = 0;
            // The existence check decides between a raw SQL update of every row with this SaleID
            // and an inserted new entry.
            bool isExist = db.Tbl_CustomerBook.Any(x => x.SaleID == model.SaleID);

            // "Debit" puts TotalAmt in both columns. For a total of 500, debit and credit each
            // rise by 500, so this invoice leaves the customer's balance unchanged.
            if (paymode == "Debit")
            {
                if (isExist == true)
                {
                    SqlConnection con = new SqlConnection(connectionString);
                    con.Open();
                    SqlCommand command3 = new SqlCommand("Update Tbl_CustomerBook Set Debit=@Debit,Credit=@Credit Where SaleID=@SaleID", con);
                    command3.Parameters.AddWithValue("@Debit", (object)model.TotalAmt ?? DBNull.Value);
                    command3.Parameters.AddWithValue("@Credit", (object)model.TotalAmt ?? DBNull.Value);
                    command3.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                    command3.ExecuteNonQuery();
                    con.Close();
                }
                else
                {
                    // Only this branch fills Narrations, and it leaves Company unset.
                    var r = new Tbl_CustomerBook
                    {
                        SaleID = model.SaleID,
                        CCode = model.CCode,
                        Customer = model.CustomerName,
                        Narrations = "Sale Invoice",
                        GatePass = model.GatePass,
                        Debit = model.TotalAmt,
                        Credit = model.TotalAmt,
                        Date = model.Date,

                    };

                    db.Tbl_CustomerBook.Add(r);
                    db.SaveChanges();
                }
            }
            else if (paymode == "Credit")
            {
                if (isExist == true)
                {
                    SqlConnection con = new SqlConnection(connectionString);
                    con.Open();
                    SqlCommand command3 = new SqlCommand("Update Tbl_CustomerBook Set Debit=@Debit,Credit=@Credit Where SaleID=@SaleID", con);
                    command3.Parameters.AddWithValue("@Debit", debit);
                    command3.Parameters.AddWithValue("@Credit", (object)model.TotalAmt ?? DBNull.Value);
                    command3.Parameters.AddWithValue("@SaleID", (object)model.SaleID ?? DBNull.Value);
                    command3.ExecuteNonQuery();
                    con.Close();
                }
                else
                {
                    // Unlike the "Debit" insert, this one fills Company and leaves Narrations
                    // unset.
                    var r = new Tbl_CustomerBook
                    {
                        SaleID = model.SaleID,
                        CCode = model.CCode,
                        Customer = model.CustomerName,
                        Company = model.Company,
                        GatePass = model.GatePass,
                        Debit = debit,
                        Credit = model.TotalAmt,
                        Date = model.Date,

                    };

                    db.Tbl_CustomerBook.Add(r);
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Rebuilds the customer's Debit, Credit and Balance from all of that customer's book rows,
        /// so the result is the same however many times it runs.
        /// </summary>
        protected void updateCustomer(Tbl_SaleInvoice model)
        {
            var debit = db.Tbl_CustomerBook.Where(x => x.CCode == model.CCode).Sum(x => x.Debit);
            var credit = db.Tbl_CustomerBook.Where(x => x.CCode == model.CCode).Sum(x => x.Credit);
            // Convert.ToDecimal turns a null sum, such as for a customer with no rows, into 0.
            decimal dr = Convert.ToDecimal(debit);
            decimal cr = Convert.ToDecimal(credit);
            // Balance is credit minus debit; for example, credits of 1500 and debits of 900 give
            // 600.
            decimal balance = cr - dr;

            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            SqlCommand command3 = new SqlCommand("Update Tbl_Customer Set Debit=@Debit,Credit=@Credit,Balance=@Balance Where CCode=@CCode", con);
            command3.Parameters.AddWithValue("@Debit", dr);
            command3.Parameters.AddWithValue("@Credit", cr);
            command3.Parameters.AddWithValue("@Balance", balance);
            command3.Parameters.AddWithValue("@CCode", (object)model.CCode ?? DBNull.Value);
            command3.ExecuteNonQuery();
            con.Close();
        }
        /// <summary>
        /// Picks a filter from the fields that are filled in. The date range includes both ends,
        /// and the customer name is matched case-insensitively.
        /// </summary>
        public ActionResult SaleList(Tbl_SaleInvoice model)
        {
            List<Tbl_SaleInvoice> list;
            // A customer code, a name and both dates gives a filter on customer and date range
            // together.
            if (model.CCode != null && !String.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                list = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase) && x.Date >= model.Date && x.Date <= model.DDate).ToList();
            }
            else if (model.CCode == null && String.IsNullOrEmpty(model.CustomerName) && model.Date != null && model.DDate != null)
            {
                list = db.Tbl_SaleInvoice.Where(x => x.Date >= model.Date && x.Date <= model.DDate).ToList();

            }
            else if (model.CCode != null && !String.IsNullOrEmpty(model.CustomerName) && model.Date == null && model.DDate == null)
            {
                list = db.Tbl_SaleInvoice.Where(x => x.CCode == model.CCode && x.CustomerName.Equals(model.CustomerName, StringComparison.InvariantCultureIgnoreCase)).ToList();

            }



            else
            {
                // Any other mix, such as only one date or a code without a name, falls back to the
                // 50 most recent invoices.
                list = db.Tbl_SaleInvoice.OrderByDescending(x => x.SaleID).Take(50).ToList();
            }

            return Json(list, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Renders a view instead of returning JSON. Both dates must be given for the range to
        /// apply.
        /// </summary>
        public ActionResult List(string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> list;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                // Convert.ToDateTime parses with the current culture and throws a FormatException
                // on text it cannot read.
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                list = db.Tbl_SaleInvoice.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                // With no ordering, which 50 rows come back is left to the database.
                list = db.Tbl_SaleInvoice.Take(50).ToList();
            }

            return View(list);
        }
        /// <summary>
        /// Filters by customer and inclusive date range only when all three arguments are present;
        /// otherwise it shows 50 unordered invoices.
        /// </summary>
        public ActionResult ListReport(int? ccode, string dt1, string dt2)
        {
            List<Tbl_SaleInvoice> list;
            if (ccode != null && !string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                list = db.Tbl_SaleInvoice.Where(x => x.CCode == ccode && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                list = db.Tbl_SaleInvoice.Take(50).ToList();
            }

            return View(list);
        }

        public ActionResult ExportToExcelReport()
        {
            return View();
        }
        public ActionResult GetExcelData()
        {
            // Returns the first 50 invoices with no filter and no ordering.
            var r = db.Tbl_SaleInvoice.Take(50).ToList();
            return Json(r, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Rebuilds Tbl_SaleReport on every call, so the view always shows only the range that was
        /// just asked for.
        /// </summary>
        public ActionResult SaleReport(string dt1, string dt2)
        {
            // The table is cleared first, so each barcode is inserted the first time it appears in
            // the loop.
            DeleteReport();
            List<Tbl_SaleReport> l;
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                var q = db.TblPurchaseItems.ToList();
                // Iterates purchase rows, not barcodes. A barcode held in two batches is inserted
                // once and then updated with the same quantity on its second row.
                foreach(var item in q)
                {
                    bool isExist = db.Tbl_SaleReport.Any(x => x.Barcode == item.Barcode);
                    // Sums sold quantity per barcode over all batches within the inclusive range.
                    var qty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                    if (isExist == true)
                    {
                        // A null sum, meaning no sales in range, leaves the report without a row
                        // for that barcode.
                        if (qty != null)
                        {
                            SqlConnection con = new SqlConnection(connectionString);
                            con.Open();
                            SqlCommand command3 = new SqlCommand("Update Tbl_SaleReport Set Qty=@Qty Where Barcode=@Barcode", con);
                            command3.Parameters.AddWithValue("@Qty", (object)qty ?? DBNull.Value);
                            command3.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                            command3.ExecuteNonQuery();
                            con.Close();
                        }
                    }
                    else
                    {
                        if(qty != null)
                        {
                            var r = new Tbl_SaleReport
                            {

                                Barcode = item.Barcode,
                                Item = item.Item,
                                Size = item.Size,
                                Unit = item.Unit,
                                CostRate = item.CostRate,
                                SaleRate = item.SaleRate,
                                Qty = qty,
                                Date = DateTime.Now

                            };

                            db.Tbl_SaleReport.Add(r);
                            db.SaveChanges();
                        }
                        

                       

                     
                    }
                }
                l = db.Tbl_SaleReport.ToList();
            }
            else
            {
               // Without both dates the report shows today's sales.
               updateToday();
                l = db.Tbl_SaleReport.ToList();
            }

            return View(l);
        }
        private void updateToday()
        {
            // Formatting to a date and parsing back drops the time, leaving midnight today.
            string now = DateTime.Now.ToString("yyyy-MM-dd");
            DateTime dts = Convert.ToDateTime(now);
            var q = db.TblPurchaseItems.ToList();
            foreach (var item in q)
            {
                bool isExist = db.Tbl_SaleReport.Any(x => x.Barcode == item.Barcode);
                // Uses exact equality with midnight, so only items whose stored Date has no time
                // part are counted.
                var qty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.Date ==dts).Sum(x => x.Qty);
                if (isExist == true)
                {
                    if (qty != null)
                    {
                        SqlConnection con = new SqlConnection(connectionString);
                        con.Open();
                        SqlCommand command3 = new SqlCommand("Update Tbl_SaleReport Set Qty=@Qty Where Barcode=@Barcode", con);
                        command3.Parameters.AddWithValue("@Qty", (object)qty ?? DBNull.Value);
                        command3.Parameters.AddWithValue("@Barcode", (object)item.Barcode ?? DBNull.Value);
                        command3.ExecuteNonQuery();
                        con.Close();
                    }
                }
                else
                {
                    // As in SaleReport, a barcode with no matching sales gets no report row.
                    if (qty != null)
                    {
                        var r = new Tbl_SaleReport
                        {

                            Barcode = item.Barcode,
                            Item = item.Item,
                            Size = item.Size,
                            Unit = item.Unit,
                            CostRate = item.CostRate,
                            SaleRate = item.SaleRate,
                            Qty = qty,
                            Date = DateTime.Now

                        };

                        db.Tbl_SaleReport.Add(r);
                        db.SaveChanges();
                    }




                }
            }
        }
        /// <summary>
        /// Deletes every row in Tbl_SaleReport; SaleReport calls this before rebuilding.
        /// </summary>
        private void DeleteReport()
        {
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            SqlCommand delete = new SqlCommand("Delete From Tbl_SaleReport", con);
            delete.ExecuteNonQuery();
            con.Close();
        }
    }

}
