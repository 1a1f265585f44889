/*
 * Backs a purchase-invoice screen. Most actions are read-only JSON lookups over vendors, purchase
 * invoices, invoice items and batch stock rows; List renders a view. Saving an invoice runs a
 * fixed chain: write the header, write the line items, add missing batch rows, recompute stock per
 * barcode and batch, write the vendor-ledger row, then recompute the vendor totals. The order
 * matters because each later step sums rows written by an earlier step. Writes go through both the
 * Entity Framework context and raw SqlCommand updates on new connections. The deletion actions
 * pass the affected items to the stock recalculation through Session["ordercart"].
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
    public class PurchaseController : Controller
    {
        /// <summary>
        /// Used by every raw SqlCommand below. These writes go straight to the database and do not
        /// pass through the db context.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;
        /// <summary>
        /// One context is created per controller instance and shared by all queries and EF inserts
        /// in a request.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        /// <summary>
        /// Both values are taken once, when the controller is constructed, and are not refreshed
        /// during the request.
        /// </summary>
        DateTime date = System.DateTime.Now;
        String month = System.DateTime.Now.ToString("M-yyyy");

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Proposes the next purchase order number as the highest existing POID plus one. For
        /// example, a maximum of 41 yields 42. A null maximum converts to 0, so it yields 1.
        /// </summary>
        public ActionResult getPoNo(int? vid)
        {
            long? i = db.Tbl_PurchaseInvoice.DefaultIfEmpty().Max(x => x.POID);
            int cid = Convert.ToInt32(i) + 1;
            return Json(cid, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getDepartment()
        {
            var vendors = db.Tbl_Vendor;
            return Json(vendors.Select(x => new
            {
                VCode = x.VCode,
                VendorName = x.VendorName
            }).ToList(), JsonRequestBehavior.AllowGet);
        }

        public ActionResult getInvoice()
        {
            var list = db.Tbl_PurchaseInvoice.OrderByDescending(x => x.POID).Take(50).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns invoices whose Payment differs from TotalAmt, whether underpaid or overpaid.
        /// </summary>
        public ActionResult getBalanceInvoice()
        {
            var list = db.Tbl_PurchaseInvoice.Where(x => x.Payment != x.TotalAmt).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getVendorRecord(int? vid)
        {
            var obj = db.Tbl_Vendor.Where(x => x.VCode == vid).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getProduct()
        {
            var obj = db.TblPurchaseItems.ToList();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getSaleItem()
        {
            var obj = db.TblSaleItems.ToList();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A barcode can have several batch rows. The one with the lowest Id is returned, and it is
        /// null when nothing matches.
        /// </summary>
        public ActionResult FetchRate(TblPurchaseItem model)
        {
            var obj = db.TblPurchaseItems.Where(x => x.Barcode == model.Barcode).OrderBy(x => x.Id).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same lookup as FetchRate, but keyed on batch number, and again the lowest Id wins.
        /// </summary>
        public ActionResult FetchRateBatchNo(TblPurchaseItem model)
        {
            var obj = db.TblPurchaseItems.Where(x => x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).OrderBy(x => x.Id).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        public ActionResult FetchSaleItemRate(TblSaleItem model)
        {
            var obj = db.TblSaleItems.Where(x => x.Barcode == model.Barcode).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        public ActionResult getInvIdNo(int? vid)
        {
            var obj = db.Tbl_PurchaseInvoice.Where(x => x.POID == vid).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getEditInvoice(int? vid)
        {
            var obj = db.Tbl_PurchaseInvoice.Where(x => x.Id == vid).FirstOrDefault();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns every line item of one purchase order, matched on the posted model's POID.
        /// </summary>
        public ActionResult fetchPoItem(Tbl_PurchaseInvoiceItem model)
        {
            var obj = db.Tbl_PurchaseInvoiceItem.Where(x => x.POID == model.POID).ToList();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            var obj = db.Tbl_PurchaseInvoiceItem.Where(x => x.Id == ID).FirstOrDefault();
            var temp = db.Tbl_PurchaseInvoiceItem.Where(x => x.Id == ID).ToList();
            if (obj != null) db.Tbl_PurchaseInvoiceItem.Remove(obj);
            // The save must happen before the stock recalculation, because that step re-sums
            // Tbl_PurchaseInvoiceItem from the database.
            db.SaveChanges();
            Session["ordercart"] = temp;
            UpdateStockAdjustmentModelSessionCart();
            return Json(JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Nothing is written unless TotalAmt is above zero and Payment is zero or more. Either way
        /// the client receives an empty string.
        /// </summary>
        public JsonResult POSaveInvoice(Tbl_PurchaseInvoiceItem[] order, Tbl_PurchaseInvoice model)
        {
            if (model.TotalAmt > 0 && model.Payment >= 0)
            {
                var date = Convert.ToDateTime(model.Date);
                // CDate stores the invoice date as a dd-MM-yyyy string, not the time of saving.
                string date1 = date.ToString("dd-MM-yyyy");
                // An Id of zero or less means a new invoice. Any other Id updates the existing
                // row.
                if (model.Id <= 0)
                {
                    Tbl_PurchaseInvoice Mod = new Tbl_PurchaseInvoice
                    {
                        POID = model.POID,
                        VCode = model.VCode,
                        VendorName = model.VendorName,
                        Factory = model.Factory,
                        Name = model.Name,
                        Contact = model.Contact,
                        GatePass = model.GatePass,
                        VehicleNo = model.VehicleNo,
                        ReceivedBy = model.ReceivedBy,
                        PayReceivedBy = model.PayReceivedBy,
                        PurchaseAmt = model.PurchaseAmt,
                        Discount = model.Discount,
                        TotalAmt = model.TotalAmt,
                        Payment = model.Payment,
                        Date = model.Date,
                        DDate = model.DDate,
                        CDate = date1,
                        ITime = model.ITime
                    };

                    db.Tbl_PurchaseInvoice.Add(Mod);
                    db.SaveChanges();
                }
                else
                {
                    model.CDate = date1;

                    // The posted model is attached as Modified, so every mapped column is
                    // overwritten with the posted values, including fields the client left empty.
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }

                // Items are written first because stock recalculation sums purchase quantities
                // from saved items. The ledger row is written before updateVendor because vendor
                // totals are summed from Tbl_VendorBook.
                UpdateInvoiceItems(order, model);
                UpdateBatchItems(order);
                UpdateStockAdjustmentModel(order);
                updateBook(model);
                updateVendor(model);
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePreviousInvoice(Tbl_PurchaseInvoice model)
        {
            // The items are captured in the session before deletion, so their barcode and batch
            // pairs are still known when stock is recomputed afterwards.
            var temp = db.Tbl_PurchaseInvoiceItem.Where(x => x.POID == model.POID).ToList();
            Session["ordercart"] = temp;
            // Header, items and ledger rows for the POID are removed by three separate statements
            // on one connection, in that order.
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            SqlCommand cmd = new SqlCommand("Delete From Tbl_PurchaseInvoice Where POID=@POID", con);
            cmd.Parameters.AddWithValue("@POID", DbValue(model.POID));
            SqlCommand cmd1 = new SqlCommand("Delete From Tbl_PurchaseInvoiceItem Where POID=@POID", con);
            cmd1.Parameters.AddWithValue("@POID", DbValue(model.POID));
            SqlCommand cmd2 = new SqlCommand("Delete From Tbl_VendorBook Where POID=@POID", con);
            cmd2.Parameters.AddWithValue("@POID", DbValue(model.POID));
            cmd.ExecuteNonQuery();
            cmd1.ExecuteNonQuery();
            cmd2.ExecuteNonQuery();
            con.Close();

            // Stock and vendor totals are recomputed only when a vendor code and name accompany
            // the request. Otherwise the session cart is stored but not used here.
            if (model.VCode > 0 && !string.IsNullOrEmpty(model.VendorName))
            {
                UpdateStockAdjustmentModelSessionCart();
                updateVendor(model);
            }
            return Json("", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Each item is keyed by POID, Barcode and BatchNo. A match gets its Rate, SaleRate, Qty
        /// and Total overwritten, while Item and Size keep their stored values. An unmatched item
        /// is inserted with the header's Date.
        /// </summary>
        protected void UpdateInvoiceItems(Tbl_PurchaseInvoiceItem[] order, Tbl_PurchaseInvoice model)
        {
            if (order != null && order.Count() > 0)
            {
                foreach (var item in order)
                {
                    bool isExist = db.Tbl_PurchaseInvoiceItem.Any(x => x.POID == item.POID && x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase));

                    if (isExist)
                    {
                        SqlConnection con1 = new SqlConnection(connectionString);
                        con1.Open();
                        // Each updated item opens and closes its own connection.
                        SqlCommand cmd = new SqlCommand("Update Tbl_PurchaseInvoiceItem Set Rate=@Rate,SaleRate=@SaleRate,Qty=@Qty,Total=@Total Where POID=@POID AND Barcode=@Barcode AND BatchNo=@BatchNo", con1);
                        cmd.Parameters.AddWithValue("@Rate", DbValue(item.Rate));
                        cmd.Parameters.AddWithValue("@SaleRate", DbValue(item.SaleRate));
                        cmd.Parameters.AddWithValue("@Qty", DbValue(item.Qty));
                        cmd.Parameters.AddWithValue("@Total", DbValue(item.Total));
                        cmd.Parameters.AddWithValue("@POID", DbValue(item.POID));
                        cmd.Parameters.AddWithValue("@Barcode", DbValue(item.Barcode));
                        // A null batch number is sent as an empty string, so it only matches rows
                        // stored with an empty BatchNo.
                        cmd.Parameters.AddWithValue("@BatchNo", item.BatchNo ?? string.Empty);
                        cmd.ExecuteNonQuery();
                        con1.Close();
                    }
                    else
                    {
                        Tbl_PurchaseInvoiceItem Mod = new Tbl_PurchaseInvoiceItem
                        {
                            POID = item.POID,
                            BatchNo = item.BatchNo,
                            Barcode = item.Barcode,
                            Item = item.Item,
                            Size = item.Size,
                            Rate = item.Rate,
                            SaleRate = item.SaleRate,
                            Qty = item.Qty,
                            Total = item.Total,
                            Date = model.Date
                        };
                        db.Tbl_PurchaseInvoiceItem.Add(Mod);
                        db.SaveChanges();
                    }
                }
            }
        }
        /// <summary>
        /// Registers each new barcode and batch pair in TblPurchaseItems with StockInHand 0. The
        /// cost is taken from the invoice Rate.
        /// </summary>
        protected void UpdateBatchItems(Tbl_PurchaseInvoiceItem[] order)
        {
            if (order != null && order.Count() > 0)
            {
                foreach (var item in order)
                {
                    bool isExist = db.TblPurchaseItems.Any(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase));
                    if (!isExist)
                    {
                        // Colour, Unit and PackQty are copied from the barcode's earliest batch
                        // row. This requires the barcode to already have at least one row, because
                        // obj's members are read directly.
                        var obj = db.TblPurchaseItems.Where(x => x.Barcode == item.Barcode).OrderBy(x => x.Id).FirstOrDefault();
                        var Mod = new TblPurchaseItem
                        {
                            BatchNo = item.BatchNo,
                            Barcode = item.Barcode,
                            Item = item.Item,
                            Size = item.Size,
                            Colour = obj.Colour,
                            Unit = obj.Unit,
                            CostRate = item.Rate,
                            SaleRate = item.SaleRate,
                            PackQty = obj.PackQty,
                            StockInHand = 0
                        };
                        db.TblPurchaseItems.Add(Mod);
                        db.SaveChanges();
                    }
                }
            }
        }
        /// <summary>
        /// A null order array is treated as empty, so the loop simply does nothing.
        /// </summary>
        private void UpdateStockAdjustmentModel(Tbl_PurchaseInvoiceItem[] order)
        {
            foreach (var items in order ?? new Tbl_PurchaseInvoiceItem[0])
            {
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
                var purchaseQty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                var saleQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                // Stock is computed as StockInHand plus adjustments in plus purchased quantity,
                // minus adjustments out and sold quantity. For example, 10 + 5 + 100 − (3 + 40) =
                // 72. A null sum converts to 0.
                decimal adjustStock = Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseQty) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(saleQty));
                SqlConnection con = new SqlConnection(connectionString);
                con.Open();
                // The result overwrites Stock on every TblPurchaseItem row with that barcode and
                // batch.
                SqlCommand cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", con);
                cmd.Parameters.AddWithValue("@Stock", adjustStock);
                cmd.Parameters.AddWithValue("@Barcode", DbValue(items.Barcode));
                cmd.Parameters.AddWithValue("@BatchNo", items.BatchNo ?? string.Empty);
                cmd.ExecuteNonQuery();
                con.Close();

            }
        }
        /// <summary>
        /// Applies the same stock formula as UpdateStockAdjustmentModel, but the pairs come from
        /// Session["ordercart"]. The caller must store a list there first, or the loop has nothing
        /// to read.
        /// </summary>
        private void UpdateStockAdjustmentModelSessionCart()
        {
            List<Tbl_PurchaseInvoiceItem> cart = (List<Tbl_PurchaseInvoiceItem>)Session["ordercart"];

            foreach (var items in cart)
            {
                var stockInHand = db.TblPurchaseItems.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);
                var stockIn = db.TblStockAdjustments.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
                var stockOut = db.TblStockAdjustments.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
                var purchaseQty = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                var saleQty = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == items.Barcode && x.BatchNo.Equals(items.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
                decimal adjustStock = Convert.ToDecimal(stockInHand) + Convert.ToDecimal(stockIn) + Convert.ToDecimal(purchaseQty) - (Convert.ToDecimal(stockOut) + Convert.ToDecimal(saleQty));
                SqlConnection con = new SqlConnection(connectionString);
                con.Open();
                SqlCommand cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", con);
                cmd.Parameters.AddWithValue("@Stock", adjustStock);
                cmd.Parameters.AddWithValue("@Barcode", DbValue(items.Barcode));
                cmd.Parameters.AddWithValue("@BatchNo", items.BatchNo ?? string.Empty);
                cmd.ExecuteNonQuery();
                con.Close();

            }

        }
        /// <summary>
        /// Keeps one ledger row per POID, with Debit set to the amount paid and Credit set to the
        /// invoice total. An existing row has only these two columns updated.
        /// </summary>
        protected void updateBook(Tbl_PurchaseInvoice model)
        {
            bool isExist = db.Tbl_VendorBook.Any(x => x.POID == model.POID);
            if (isExist)
            {
                SqlConnection con = new SqlConnection(connectionString);
                con.Open();
                SqlCommand cmd = new SqlCommand("Update Tbl_VendorBook Set Debit=@Debit,Credit=@Credit Where POID=@POID", con);
                cmd.Parameters.AddWithValue("@Debit", DbValue(model.Payment));
                cmd.Parameters.AddWithValue("@Credit", DbValue(model.TotalAmt));
                cmd.Parameters.AddWithValue("@POID", DbValue(model.POID));
                cmd.ExecuteNonQuery();
                con.Close();
            }
            else
            {
                // A new ledger row carries the fixed narration "Purchase Invoice" and the
                // invoice's own Date.
                Tbl_VendorBook Mod = new Tbl_VendorBook
                {
                    POID = model.POID,
                    VCode = model.VCode,
                    VendorName = model.VendorName,
                    Factory = model.Factory,
                    Narrations = "Purchase Invoice",
                    GatePass = model.GatePass,
                    Debit = model.Payment,
                    Credit = model.TotalAmt,
                    Date = model.Date
                };
                db.Tbl_VendorBook.Add(Mod);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Rebuilds the vendor's totals from all of its ledger rows, matched on both VCode and
        /// VendorName.
        /// </summary>
        protected void updateVendor(Tbl_PurchaseInvoice model)
        {
            var debit = db.Tbl_VendorBook.Where(x => x.VCode == model.VCode && x.VendorName.Equals(model.VendorName)).Sum(x => x.Debit);
            var credit = db.Tbl_VendorBook.Where(x => x.VCode == model.VCode && x.VendorName.Equals(model.VendorName)).Sum(x => x.Credit);
            decimal vDeb = Convert.ToDecimal(debit);
            decimal vCred = Convert.ToDecimal(credit);
            // Balance is credit minus debit. For example, credits of 5000 and debits of 3200 give
            // 1800.
            decimal vBal = vCred - vDeb;
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            // Only a vendor row whose code and name both match is updated. If the name differs, no
            // row changes.
            SqlCommand cmd = new SqlCommand("Update Tbl_Vendor Set Debit=@Debit,Credit=@Credit,Balance=@Balance Where VCode=@VCode AND VendorName=@VendorName", con);
            cmd.Parameters.AddWithValue("@Debit", vDeb);
            cmd.Parameters.AddWithValue("@Credit", vCred);
            cmd.Parameters.AddWithValue("@Balance", vBal);
            cmd.Parameters.AddWithValue("@VCode", DbValue(model.VCode));
            cmd.Parameters.AddWithValue("@VendorName", model.VendorName ?? string.Empty);
            cmd.ExecuteNonQuery();
            con.Close();
        }

        /// <summary>
        /// Maps a null value to DBNull.Value so the parameter is sent as SQL NULL. A plain null
        /// would leave the parameter without a value.
        /// </summary>
        private static object DbValue(object value)
        {
            return value ?? DBNull.Value;
        }

        /// <summary>
        /// Filters by vendor code and name. The date range runs from model.Date to model.DDate, and
        /// both ends are included.
        /// </summary>
        public ActionResult PoList(Tbl_PurchaseInvoice model)
        {
            var list = db.Tbl_PurchaseInvoice.Where(x => x.VCode == model.VCode && x.VendorName.Equals(model.VendorName, StringComparison.InvariantCultureIgnoreCase) && x.Date >= model.Date && x.Date <= model.DDate).ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Picks one of four filters. With a vendor and both dates, it filters by vendor and range.
        /// With a vendor and no dates, it returns all of that vendor's invoices. With no vendor and
        /// both dates, it filters by range only. Any other mix, such as a single date, returns the
        /// first 50 rows.
        /// </summary>
        public ActionResult List(int? vcode, string dt1, string dt2)
        {
            List<Tbl_PurchaseInvoice> list = new List<Tbl_PurchaseInvoice>();
            if (vcode > 0 && (!string.IsNullOrEmpty(dt1)) && (!string.IsNullOrEmpty(dt2)))
            {
                // The strings are parsed with Convert.ToDateTime under the current culture, and
                // both dates are inclusive bounds.
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                list = db.Tbl_PurchaseInvoice.Where(x => x.VCode == vcode && x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else if (vcode > 0 && string.IsNullOrEmpty(dt1) && string.IsNullOrEmpty(dt2))
            {
                list = db.Tbl_PurchaseInvoice.Where(x => x.VCode == vcode).ToList();
            }
            else if ((vcode ?? 0) <= 0 && ((!string.IsNullOrEmpty(dt1)) && (!string.IsNullOrEmpty(dt2))))
            {
                DateTime dts1 = Convert.ToDateTime(dt1);
                DateTime dts2 = Convert.ToDateTime(dt2);
                list = db.Tbl_PurchaseInvoice.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                list = db.Tbl_PurchaseInvoice.Take(50).ToList();
            }
            return View(list);
        }
    }
}
