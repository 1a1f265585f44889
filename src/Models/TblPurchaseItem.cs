/*
 * Row of a purchase item with barcode, batch, size, colour, unit, cost and sale rates, pack
 * quantity and stock figures.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblPurchaseItem
    {
        public long Id { get; set; }
        /// <summary>
        /// Barcode is long? here but int? on Tbl_PurchaseInvoiceItem, so matching the two needs a
        /// conversion.
        /// </summary>
        public Nullable<long> Barcode { get; set; }
        public string BatchNo { get; set; }
        public string Item { get; set; }
        public string Size { get; set; }
        public string Colour { get; set; }
        public string Unit { get; set; }
        public Nullable<decimal> CostRate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public Nullable<decimal> PackQty { get; set; }
        public Nullable<decimal> StockInHand { get; set; }
        public Nullable<decimal> Stock { get; set; }
    }
}
