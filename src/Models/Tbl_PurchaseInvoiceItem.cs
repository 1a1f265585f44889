/*
 * Row of one purchased line carrying the POID also found on Tbl_PurchaseInvoice, with barcode,
 * batch, item, size, unit, rates, pack quantity, quantity and Total.
 */
namespace GalsaRa.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    

    public partial class Tbl_PurchaseInvoiceItem
    {
        public long Id { get; set; }
        public Nullable<long> POID { get; set; }
        /// <summary>
        /// Barcode is int? here but long? on TblPurchaseItem.
        /// </summary>
        public Nullable<int> Barcode { get; set; }
        public string BatchNo { get; set; }
        public string Item { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public Nullable<decimal> Rate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public Nullable<decimal> PackQty { get; set; }
        public Nullable<decimal> Qty { get; set; }
        public Nullable<decimal> Total { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
