/*
 * Row shaped like part of Tbl_SaleInvoiceItemMarbel, with the same SaleID, barcode, item,
 * description, measures, Pcs and delivered and remaining quantities, plus an IssueQty and no rates
 * or totals.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleInvoiceItemMarbelLedger
    {
        public long Id { get; set; }
        public Nullable<long> SaleID { get; set; }
        public Nullable<int> Barcode { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public string AMeasure { get; set; }
        public string Measure { get; set; }
        public Nullable<decimal> Pcs { get; set; }
        public Nullable<decimal> DeliveredQty { get; set; }
        public Nullable<decimal> RemainingQty { get; set; }
        public Nullable<decimal> IssueQty { get; set; }
    }
}
