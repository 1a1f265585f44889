/*
 * Row of one sold line carrying the SaleID also found on Tbl_SaleInvoice, with barcode, batch,
 * item, size, unit, cost and sale rates, quantity and totals.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleInvoiceItem
    {
        public long Id { get; set; }
        public Nullable<long> SaleID { get; set; }
        public Nullable<int> Barcode { get; set; }
        public string BatchNo { get; set; }
        public string Item { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public Nullable<decimal> CostRate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public Nullable<decimal> Qty { get; set; }
        /// <summary>
        /// CostTotal and SaleTotal are stored columns, not computed from Qty and the rates.
        /// </summary>
        public Nullable<decimal> CostTotal { get; set; }
        public Nullable<decimal> SaleTotal { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
