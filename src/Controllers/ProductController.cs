/*
 * Manages purchase items, sale items, receipts, stock adjustments and two date-range stock
 * reports, all stored through one Entity Framework context per controller instance. Each entity
 * has the same pattern: a GET action that loads a record by Id or prepares a blank one, a POST
 * action that updates or inserts it, a list action and an anti-forgery-protected delete. Whenever
 * a purchase item or stock adjustment is saved or deleted, a private helper recomputes the stored
 * Stock of the matching TblPurchaseItem rows and writes it with a parameterised ADO.NET UPDATE.
 * Sale item adjustments do the same for TblSaleItem. The reports empty a shared table with a raw
 * DELETE, then refill it with one row per purchase item before the view reads it.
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
    public class ProductController : Controller
    {
        /// <summary>
        /// Read once when the controller is constructed; used only by the raw SqlConnection calls,
        /// which bypass the Entity Framework context.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["MyConnection"].ConnectionString;

        /// <summary>
        /// One context per request's controller instance, shared by every action and helper here
        /// and released in Dispose.
        /// </summary>
        FinalDistributionDbEntities db = new FinalDistributionDbEntities();
        string date = DateTime.Now.ToString("MM/dd/yyyy");
        string month = DateTime.Now.ToString("MM/yyyy");
        public ActionResult ProductItem()
        {
            return View();
        }
        /// <summary>
        /// Sends only the Item names, in whatever order the database returns them, as a JSON array
        /// that GET requests may fetch.
        /// </summary>
        public JsonResult getPItem()
        {
            return Json(db.TblPurchaseItems.Select(x => x.Item).ToList(), JsonRequestBehavior.AllowGet);
        }
        public JsonResult getSItem()
        {
            return Json(db.TblSaleItems.Select(x => x.Item).ToList(), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// A positive Id loads the stored row for editing; the view receives null if no row has
        /// that Id. Otherwise the posted model is used as a blank form with a proposed barcode.
        /// </summary>
        public ActionResult PItem(TblPurchaseItem model,string msg)
        {
            int packQty = 1;
            if (model.Id > 0)
            {
                model = db.TblPurchaseItems.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                // An empty table gets barcode 1. Otherwise the proposal is the highest Id plus
                // one, not the highest Barcode: with Ids 1, 2 and 7 the new barcode is 8 whatever
                // barcodes those rows hold.
                int count = db.TblPurchaseItems.Count();
                if(count > 0)
                {
                    var id = db.TblPurchaseItems.DefaultIfEmpty().Max(x => x.Id);
                    int barcode = Convert.ToInt32(id) + 1;
                    model.Barcode = barcode;
                    model.PackQty = packQty;
                    model.StockInHand = 0;
                    model.Stock = 0;
                }
                else
                {
                    model.Barcode = 1;
                    model.PackQty = packQty;
                    model.StockInHand = 0;
                }
                
               
            }
            // Carries the confirmation text that the POST action passes back through its redirect
            // after an insert.
            ViewBag.msg = msg;
            return View(model);
        }
        /// <summary>
        /// Handles both edit and create. In both cases the stock recompute runs only after
        /// SaveChanges, because it sums StockInHand from the database and would otherwise miss the
        /// just-posted value.
        /// </summary>
        [HttpPost]
        public ActionResult PItem(TblPurchaseItem model, int? id)
        {
            if (ModelState.IsValid)
            {
                string msg = "";
                if (model.Id > 0)
                {
                    // Marks the whole posted entity as modified, so every mapped column is
                    // overwritten with the form values, including any the form leaves empty.
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    UpdateStockAdjustmentModel(model);
                    msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " }  Updated Sucessfully!";
                    ModelState.Clear();
                    model = null;
                    return RedirectToAction("PItemList", "Product", new { msg });
                }
                else
                {
                    // Barcodes are kept unique among purchase items only at insert time; an edit
                    // can change a barcode without this check.
                    var itemexist = db.TblPurchaseItems.Any(x => x.Barcode == model.Barcode);
                    if (itemexist == false)
                    {
                        // Copies the posted fields into a fresh entity. Stock is not copied;
                        // UpdateStockAdjustmentModel fills it in right after the save.
                        var model1 = new TblPurchaseItem
                        {
                            Barcode = model.Barcode,
                            BatchNo = model.BatchNo,
                            Item = model.Item,
                            Size = model.Size,
                            Colour = model.Colour,
                            Unit = model.Unit,
                            CostRate = model.CostRate,
                            SaleRate = model.SaleRate,
                            PackQty = model.PackQty,
                            StockInHand = model.StockInHand,
                        };
                        db.TblPurchaseItems.Add(model1);
                        db.SaveChanges();
                        UpdateStockAdjustmentModel(model);
                        msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " }  Added Sucessfully!";
                        ModelState.Clear();
                        model = null;
                         // Redirects to the blank form rather than the list, so the GET action
                         // proposes the next barcode and shows this message.
                         return RedirectToAction("PItem", "Product", new { msg });
                    }
                    else
                    {
                        ViewBag.msg = "This barcode is already exist!";
                    }
                }
            }
            else
            {
                // Reached when model binding fails; the form is redisplayed with the posted values
                // so the user can correct them.
                ViewBag.msg = "Barcode / Itemname / Costprice / Saleprice must be enter!";
            }
            return View(model);
        }
        /// <summary>
        /// msg arrives as a query-string value from the edit redirect and is only echoed through
        /// ViewBag.
        /// </summary>
        public ActionResult PItemList(string msg)
        {
            ViewBag.msg = msg;
            var list = db.TblPurchaseItems.ToList();
            return View(list);
        }
        /// <summary>
        /// Deleting a purchase item does not recompute stock; only the row itself is removed. A
        /// missing Id is ignored and the redirect still happens.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult PItemDelete(TblPurchaseItem model)
        {
            var model1 = db.TblPurchaseItems.Find(model.Id);
            if (model1 != null) db.TblPurchaseItems.Remove(model1);
            db.SaveChanges();

            return RedirectToAction("PItemList");
        }
        public ActionResult PItemStock()
        {
            var list = db.TblPurchaseItems.ToList();
            return View(list);
        }

        /// <summary>
        /// Same Id and barcode logic as the purchase-item form: a new sale item gets the highest
        /// existing Id plus one, or 1 when the table is empty. No pack quantity or stock defaults
        /// are set here.
        /// </summary>
        public ActionResult SItem(TblSaleItem model)
        {
            if (model.Id > 0)
            {
                model = db.TblSaleItems.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                int count = db.TblSaleItems.Count();
                if (count > 0)
                {
                    var id = db.TblSaleItems.DefaultIfEmpty().Max(x => x.Id);
                    int barcode = Convert.ToInt32(id) + 1;
                    model.Barcode = barcode;
                }
                else
                {
                    model.Barcode = 1;
                }
               
            }
            return View(model);
            
          
        }
        /// <summary>
        /// Unlike the purchase-item POST, saving a sale item triggers no stock recompute and shows
        /// no confirmation message.
        /// </summary>
        [HttpPost]
        public ActionResult SItem(TblSaleItem model, int? id)
        {
             if (ModelState.IsValid)
            {
                if (model.Id > 0)
                {
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    
                    ModelState.Clear();
                    return RedirectToAction("SItemList", "Product");
                }
                else
                {
                    // Uniqueness is checked only against other sale items, so a sale item may
                    // share a barcode with a purchase item.
                    var itemexist = db.TblSaleItems.Any(x => x.Barcode == model.Barcode);
                       if (itemexist == false)
                    {
                        var model1 = new TblSaleItem
                        {
                            Barcode = model.Barcode,
                            Item = model.Item,
                            Size = model.Size,
                            Unit = model.Unit,
                            Colour = model.Colour,
                            CostRate = model.CostRate,
                            SaleRate = model.SaleRate,
                            PackQty = model.PackQty,
                            StockInHand = model.StockInHand,
                        };
                        db.TblSaleItems.Add(model1);
                        db.SaveChanges();
                        ModelState.Clear();
                        return RedirectToAction("SItemList", "Product");
                    }
                    else
                    {
                        ViewBag.msg = "This barcode is already exist!";
                    }
                }
            }
            else
            {
                ViewBag.msg = "Barcode / Itemname / Costprice / Saleprice must be enter!";
            }
            return View(model);
        }
        public ActionResult SItemList()
        {
            // Newest first, by descending Id.
            var list = db.TblSaleItems.OrderByDescending(x => x.Id).ToList();
            return View(list);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SItemDelete(TblSaleItem model)
        {
            var model1 = db.TblSaleItems.Find(model.Id);
            if (model1 != null) db.TblSaleItems.Remove(model1);
            db.SaveChanges();

            return RedirectToAction("SItemList");
        }
        public ActionResult SItemStock()
        {
            var list = db.TblSaleItems.OrderByDescending(x => x.Id).ToList();
            return View(list);
        }
        /// <summary>
        /// Returns every sale item with all columns, unfiltered, as JSON.
        /// </summary>
        public JsonResult getSItemR()
        {
            return Json(db.TblSaleItems.ToList(),JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns the first sale item with this barcode, or a JSON null when none matches.
        /// </summary>
        public JsonResult getSItemRecord(int? bcode)
        {
            return Json(db.TblSaleItems.Where(x => x.Barcode == bcode).FirstOrDefault(), JsonRequestBehavior.AllowGet);
        }
        public JsonResult getPItemR()
        {
            return Json(db.TblPurchaseItems.ToList(), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Same lookup as getSItemRecord but against purchase items.
        /// </summary>
        public JsonResult getPItemRecord(int? bcode)
        {
            return Json(db.TblPurchaseItems.Where(x => x.Barcode == bcode).FirstOrDefault(), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Receipts have no generated code; a new one starts from whatever values the query string
        /// binds.
        /// </summary>
        public ActionResult RItem(TblReceipi model)
        {
            if (model.Id > 0)
            {
                model = db.TblReceipis.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            return View(model);
        }
        [HttpPost]
        public ActionResult RItem(TblReceipi model, int? id)
        {
            if (ModelState.IsValid)
            {
                if (model.Id > 0)
                {
                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    ModelState.Clear();
                    return RedirectToAction("RItemList", "Product");
                }
                else
                {
                        // A receipt links a purchase item and a sale item by their codes and
                        // names. No uniqueness or existence check is made on either code before
                        // the insert.
                        var model1 = new TblReceipi
                        {
                            PurchaseItemCode = model.PurchaseItemCode,
                            PurchaseItem = model.PurchaseItem,
                            SaleItemCode = model.SaleItemCode,
                            SaleItem = model.SaleItem,
                            PackQty = model.PackQty,
                            Pack = model.Pack,
                            StockInHand = model.StockInHand,
                        };
                        db.TblReceipis.Add(model1);
                        db.SaveChanges();
                        ModelState.Clear();
                        return RedirectToAction("RItemList", "Product");
                }
            }
            else
            {
                // Reuses the item-form wording even though a receipt has no barcode or price
                // fields in this copy.
                ViewBag.msg = "Barcode / Itemname / Costprice / Saleprice must be enter!";
            }
            return View(model);
        }
        public ActionResult RItemList()
        {
            var list = db.TblReceipis.OrderByDescending(x => x.Id).ToList();
            return View(list);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RItemDelete(TblReceipi model)
        {
            var model1 = db.TblReceipis.Find(model.Id);
            if (model1 != null) db.TblReceipis.Remove(model1);
            db.SaveChanges();

            return RedirectToAction("RItemList");
        }
        /// <summary>
        /// New adjustments start with StockIn and StockOut both 0, so the recompute never has to
        /// handle an unset direction.
        /// </summary>
        public ActionResult StockAdjustment(TblStockAdjustment model)
        {
            if (model.Id > 0)
            {
                model = db.TblStockAdjustments.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                model.StockIn = 0;
                model.StockOut = 0;
            }
            return View(model);
        }
        /// <summary>
        /// ModelState is not consulted here, so the record is saved as bound. After the save the
        /// purchase stock for the record's barcode and batch is recomputed.
        /// </summary>
        [HttpPost]
        public ActionResult StockAdjustment(TblStockAdjustment model, int? id)
        {
            if (model.Id > 0)
            {
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                UpdateStockAdjustment(model);
                ModelState.Clear();
                ViewBag.msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " } Updated Successfully!";

            }
            else
            {
                db.TblStockAdjustments.Add(model);
                db.SaveChanges();
                UpdateStockAdjustment(model);
                ModelState.Clear();
                ViewBag.msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " } Added Successfully!";
                
            }
            // Returns the view without a model, so the form comes back empty and ready for the
            // next adjustment, with only the message carried over.
            return View();
        }
        /// <summary>
        /// The row is removed and saved first, so the recompute no longer counts it. The recompute
        /// keys on the Barcode and BatchNo of the posted model, not on the deleted row, so the form
        /// must post those values along with Id.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SADelete(TblStockAdjustment model)
        {
            var model1 = db.TblStockAdjustments.Find(model.Id);
            if (model1 != null) db.TblStockAdjustments.Remove(model1);
            db.SaveChanges();
            UpdateStockAdjustment(model);
            return RedirectToAction("StockAdjustmentList");
        }
        /// <summary>
        /// Recomputes the running stock for one barcode and batch from all sources. Opening
        /// StockInHand, adjustments in and purchase-invoice quantities are added; adjustments out
        /// and sale-invoice quantities are subtracted. Example: StockInHand 10, in 5, purchased 20,
        /// out 3, sold 12 gives 10 + 5 + 20 - (3 + 12) = 20.
        /// </summary>
        private void UpdateStockAdjustment(TblStockAdjustment model)
        {
            // Summed over all purchase-item rows with this barcode and batch, so duplicates
            // created by editing barcodes are added together.
            var spStockInHand = db.TblPurchaseItems.Where(x => x.Barcode ==model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x=>x.StockInHand);
            var stockInAdj = db.TblStockAdjustments.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
            var stockOutAdj = db.TblStockAdjustments.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
            var purchaseInvoiceItems = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
            var saleInvoiceItems = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
            // Convert.ToDecimal turns a null sum, the result when no rows match, into 0, so an
            // empty source contributes nothing.
            decimal stock = Convert.ToDecimal(spStockInHand)+Convert.ToDecimal(stockInAdj)+Convert.ToDecimal(purchaseInvoiceItems) - (Convert.ToDecimal(stockOutAdj) + Convert.ToDecimal(saleInvoiceItems));

            // Writes through a separate connection instead of the context, so tracked
            // TblPurchaseItem entities in db keep their old Stock value until reloaded.
            SqlConnection cnn = new SqlConnection(connectionString);
            cnn.Open();
            SqlCommand cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", cnn);
            cmd.Parameters.AddWithValue("@Stock", stock);
            // A null barcode is sent as DBNull; in SQL equality that matches no row, so the update
            // then changes nothing.
            cmd.Parameters.AddWithValue("@Barcode", (object)model.Barcode ?? DBNull.Value);
            // A null BatchNo is sent as an empty string, so only rows whose stored BatchNo is
            // empty are updated, not rows with NULL.
            cmd.Parameters.AddWithValue("@BatchNo", (object)model.BatchNo ?? "");
            cmd.ExecuteNonQuery();
            cnn.Close();
        }
        /// <summary>
        /// Identical calculation and UPDATE to UpdateStockAdjustment, taking the barcode and batch
        /// from a purchase item instead of an adjustment. A change to the formula must be made in
        /// both.
        /// </summary>
        private void UpdateStockAdjustmentModel(TblPurchaseItem model)
        {
            var spStockInHand = db.TblPurchaseItems.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockInHand);
            var stockInAdj = db.TblStockAdjustments.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockIn);
            var stockOutAdj = db.TblStockAdjustments.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.StockOut);
            var purchaseInvoiceItems = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
            var saleInvoiceItems = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == model.Barcode && x.BatchNo.Equals(model.BatchNo, StringComparison.InvariantCultureIgnoreCase)).Sum(x => x.Qty);
            decimal stock = Convert.ToDecimal(spStockInHand) + Convert.ToDecimal(stockInAdj) + Convert.ToDecimal(purchaseInvoiceItems) - (Convert.ToDecimal(stockOutAdj) + Convert.ToDecimal(saleInvoiceItems));

            SqlConnection cnn = new SqlConnection(connectionString);
            cnn.Open();
            SqlCommand cmd = new SqlCommand("Update TblPurchaseItem Set Stock=@Stock Where Barcode=@Barcode AND BatchNo=@BatchNo", cnn);
            cmd.Parameters.AddWithValue("@Stock", stock);
            cmd.Parameters.AddWithValue("@Barcode", (object)model.Barcode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@BatchNo", (object)model.BatchNo ?? "");
            cmd.ExecuteNonQuery();
            cnn.Close();
        }
        /// <summary>
        /// Three cases. A barcode plus both dates filters on both. Both dates without a barcode
        /// filters by date only. Anything else, including a barcode with a missing date, returns
        /// all adjustments newest first.
        /// </summary>
        public ActionResult StockAdjustmentList(int? Barcode, string fdate, string ldate)
        {
            List<TblStockAdjustment> stockAdjustments;

            if (Barcode != null && !string.IsNullOrEmpty(fdate) && !string.IsNullOrEmpty(ldate))
            {
                // Parsed with the server's current culture, so the same text can give different
                // dates on differently configured servers. A date without time means midnight, and
                // both bounds are inclusive.
                DateTime dts1 = Convert.ToDateTime(fdate);
                DateTime dts2 = Convert.ToDateTime(ldate);
                // Date-filtered results carry no explicit ordering, unlike the unfiltered list.
                stockAdjustments = db.TblStockAdjustments.Where(x => x.Barcode == Barcode && x.Date >= dts1 && x.Date <= dts2).ToList();

            }
            else if(Barcode == null && !string.IsNullOrEmpty(fdate) && !string.IsNullOrEmpty(ldate))
            {
                DateTime dts1 = Convert.ToDateTime(fdate);
                DateTime dts2 = Convert.ToDateTime(ldate);
                stockAdjustments = db.TblStockAdjustments.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                stockAdjustments = db.TblStockAdjustments.OrderByDescending(x => x.Id).ToList();
            }

            return View(stockAdjustments);
        }

        /// <summary>
        /// Same as the purchase-side adjustment form: existing rows load by Id, and new ones start
        /// at zero in and zero out.
        /// </summary>
        public ActionResult SaleItemAdjustment(TblSaleItemAdjustment model)
        {
            if (model.Id > 0)
            {
                model = db.TblSaleItemAdjustments.Where(x => x.Id == model.Id).FirstOrDefault();
            }
            else
            {
                model.StockIn = 0;
                model.StockOut = 0;
            }
            return View(model);
        }
        /// <summary>
        /// Saves without checking ModelState, then recomputes the sale item's stock for that
        /// barcode and returns an empty form with a message.
        /// </summary>
        [HttpPost]
        public ActionResult SaleItemAdjustment(TblSaleItemAdjustment model, int? id)
        {
            if (model.Id > 0)
            {
                db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                UpdateSaleItemAdjustment(model);
                ModelState.Clear();
                ViewBag.msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " } Updated Successfully!";
            }
            else
            {
                db.TblSaleItemAdjustments.Add(model);
                db.SaveChanges();
                UpdateSaleItemAdjustment(model);
                ModelState.Clear();
                ViewBag.msg = "Barcode: { " + model.Barcode + " }  Item: { " + model.Item + " } Added Successfully!";
            }
            return View();
        }
        /// <summary>
        /// Same three-way filter as StockAdjustmentList, applied to sale-item adjustments.
        /// </summary>
        public ActionResult SaleItemAdjustmentList(int? Barcode, string fdate, string ldate)
        {
            List<TblSaleItemAdjustment> stockAdjustments;

            if (Barcode != null && !string.IsNullOrEmpty(fdate) && !string.IsNullOrEmpty(ldate))
            {
                DateTime dts1 = Convert.ToDateTime(fdate);
                DateTime dts2 = Convert.ToDateTime(ldate);
                stockAdjustments = db.TblSaleItemAdjustments.Where(x => x.Barcode == Barcode && x.Date >= dts1 && x.Date <= dts2).ToList();

            }
            else if (Barcode == null && !string.IsNullOrEmpty(fdate) && !string.IsNullOrEmpty(ldate))
            {
                DateTime dts1 = Convert.ToDateTime(fdate);
                DateTime dts2 = Convert.ToDateTime(ldate);
                stockAdjustments = db.TblSaleItemAdjustments.Where(x => x.Date >= dts1 && x.Date <= dts2).ToList();
            }
            else
            {
                stockAdjustments = db.TblSaleItemAdjustments.OrderByDescending(x => x.Id).ToList();
            }

            return View(stockAdjustments);
        }
        /// <summary>
        /// Removes the row if found, then recomputes using the barcode from the posted model, so
        /// the form has to post Barcode as well as Id.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SIADelete(TblSaleItemAdjustment model)
        {
            var model1 = db.TblSaleItemAdjustments.Find(model.Id);
            if (model1 != null) db.TblSaleItemAdjustments.Remove(model1);
            db.SaveChanges();
            UpdateSaleItemAdjustment(model);
            return RedirectToAction("SaleItemAdjustmentList");
        }
        /// <summary>
        /// Sale-item stock ignores batch numbers and invoices: it is StockInHand plus adjustments
        /// in minus adjustments out across all rows with the barcode. Example: StockInHand 50, in
        /// 10, out 15 gives 45. Every TblSaleItem row with that barcode receives the same value.
        /// </summary>
        private void UpdateSaleItemAdjustment(TblSaleItemAdjustment model)
        {
            var inStockInHand = db.TblSaleItems.Where(x => x.Barcode == model.Barcode).Sum(x => x.StockInHand);
            var stockInAdj = db.TblSaleItemAdjustments.Where(x => x.Barcode == model.Barcode).Sum(x => x.StockIn);
            var stockOutAdj = db.TblSaleItemAdjustments.Where(x => x.Barcode == model.Barcode).Sum(x => x.StockOut);
            decimal stock = Convert.ToDecimal(inStockInHand) + Convert.ToDecimal(stockInAdj) - Convert.ToDecimal(stockOutAdj);

            SqlConnection cnn = new SqlConnection(connectionString);
            cnn.Open();
            SqlCommand cmd = new SqlCommand("Update TblSaleItem Set Stock=@Stock Where Barcode=@Barcode", cnn);
            cmd.Parameters.AddWithValue("@Stock", stock);
            cmd.Parameters.AddWithValue("@Barcode", (object)model.Barcode ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            cnn.Close();
        }

        /// <summary>
        /// The report table is emptied on every call before anything else, so without both dates
        /// the view receives an empty list. With both dates it is rebuilt for that range and then
        /// read back.
        /// </summary>
        public ActionResult StockReport(string dt1, string dt2)
        {
            EmptyStockReport();
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime FromDate = Convert.ToDateTime(dt1);
                DateTime LastDate = Convert.ToDateTime(dt2);
                // Shown back to the user in day/month/year form regardless of the format the dates
                // were entered in.
                ViewBag.fdate = FromDate.ToString("dd/MM/yyyy");
                ViewBag.ldate = LastDate.ToString("dd/MM/yyyy");
                updateStockReport(dt1, dt2);
                var list = db.TblStockReports.ToList();
                return View(list);
            }
            else
            {
                var list = db.TblStockReports.ToList();
                return View(list);
            }
        }
        /// <summary>
        /// Deletes every row in TblStockReport with no filter. The table holds only the most recent
        /// report, and any request that runs it clears the table for all users.
        /// </summary>
        private void EmptyStockReport()
        {
            SqlConnection cnn = new SqlConnection(connectionString);

            cnn.Open();
            SqlCommand cmd = new SqlCommand("Delete From TblStockReport", cnn);
            cmd.ExecuteNonQuery();
            cnn.Close();
        }
        /// <summary>
        /// Builds one report row per purchase item from movements dated within the inclusive range.
        /// Opening StockInHand is not included. Stock is adjustments in plus purchased quantity,
        /// and SoldStock is adjustments out plus sold quantity. Example: in 4, purchased 30, out 2,
        /// sold 18 gives Stock 34 and SoldStock 20.
        /// </summary>
        private void updateStockReport(string dt1, string dt2)
        {
            DateTime dts1 = Convert.ToDateTime(dt1);
            DateTime dts2 = Convert.ToDateTime(dt2);
            // Materialised first so the loop can run further queries on the same context while
            // iterating.
            var purchaseItemList = db.TblPurchaseItems.ToList();

            foreach (var item in purchaseItemList)
            {
                var stockInAdj = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.StockIn);
                var stockOutAdj = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.StockOut);
                var purchaseInvoiceItems = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                var saleInvoiceItems = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                decimal stock = Convert.ToDecimal(stockInAdj) + Convert.ToDecimal(purchaseInvoiceItems);
                decimal soldStock = Convert.ToDecimal(stockOutAdj) + Convert.ToDecimal(saleInvoiceItems);


                var model = new TblStockReport
                {
                    Barcode = item.Barcode,
                    BatchNo = item.BatchNo,
                    Item = item.Item,
                    Size = item.Size,
                    Colour = item.Colour,
                    Unit = item.Unit,
                    CostRate = item.CostRate,
                    SaleRate = item.SaleRate,
                    PackQty = item.PackQty,
                    Stock = stock,
                    SoldStock= soldStock,
                };
                    // Saves once per item, so a failure partway leaves the report holding only the
                    // items processed so far.
                    db.TblStockReports.Add(model);
                    db.SaveChanges();
            }
        }
        /// <summary>
        /// Same empty-then-rebuild flow as StockReport, but on TblStockSoldReport, with a sales
        /// total added to each row.
        /// </summary>
        public ActionResult StockSoldReport(string dt1, string dt2)
        {
            EmptyStockSoldReport();
            if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
            {
                DateTime FromDate = Convert.ToDateTime(dt1);
                DateTime LastDate = Convert.ToDateTime(dt2);
                ViewBag.fdate = FromDate.ToString("dd/MM/yyyy");
                ViewBag.ldate = LastDate.ToString("dd/MM/yyyy");
                updateStockSoldReport(dt1, dt2);
                var list = db.TblStockSoldReports.ToList();
                return View(list);
            }
            else
            {
                var list = db.TblStockSoldReports.ToList();
                return View(list);
            }
        }
        /// <summary>
        /// Clears TblStockSoldReport completely, in the same way EmptyStockReport clears its table.
        /// </summary>
        private void EmptyStockSoldReport()
        {
            SqlConnection cnn = new SqlConnection(connectionString);

            cnn.Open();
            SqlCommand cmd = new SqlCommand("Delete From TblStockSoldReport", cnn);
            cmd.ExecuteNonQuery();
            cnn.Close();
        }
        /// <summary>
        /// Repeats the updateStockReport calculation per purchase item and date range. It also sums
        /// SaleTotal from sale-invoice lines for the same barcode, batch and dates.
        /// </summary>
        private void updateStockSoldReport(string dt1, string dt2)
        {
            DateTime dts1 = Convert.ToDateTime(dt1);
            DateTime dts2 = Convert.ToDateTime(dt2);
            var purchaseItemList = db.TblPurchaseItems.ToList();

            foreach (var item in purchaseItemList)
            {
                var stockInAdj = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.StockIn);
                var stockOutAdj = db.TblStockAdjustments.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.StockOut);
                var purchaseInvoiceItems = db.Tbl_PurchaseInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                var saleInvoiceItems = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.Qty);
                var saleTotal = db.Tbl_SaleInvoiceItem.Where(x => x.Barcode == item.Barcode && x.BatchNo.Equals(item.BatchNo, StringComparison.InvariantCultureIgnoreCase) && x.Date >= dts1 && x.Date <= dts2).Sum(x => x.SaleTotal);
                decimal stock = Convert.ToDecimal(stockInAdj) + Convert.ToDecimal(purchaseInvoiceItems);
                decimal soldStock = Convert.ToDecimal(stockOutAdj) + Convert.ToDecimal(saleInvoiceItems);
                // The summed SaleTotal is stored in the report's PackQty column; the item's own
                // PackQty is not carried over here.
                decimal packQty = Convert.ToDecimal(saleTotal);

                var model = new TblStockSoldReport
                {
                    Barcode = item.Barcode,
                    BatchNo = item.BatchNo,
                    Item = item.Item,
                    Size = item.Size,
                    Colour = item.Colour,
                    Unit = item.Unit,
                    CostRate = item.CostRate,
                    SaleRate = item.SaleRate,
                    PackQty=packQty,
                    Stock = stock,
                    SoldStock = soldStock,
                };
                db.TblStockSoldReports.Add(model);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Disposes the shared context together with the controller. The raw SqlConnections are
        /// opened and closed inside their own helpers and are not tracked here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
