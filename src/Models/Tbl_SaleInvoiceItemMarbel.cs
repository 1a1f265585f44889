/*
 * Row of a sold Marbel line carrying SaleID, with barcode, item, description, cost and sale rates,
 * AMeasure and Measure text, AFeet, Feet and Pcs figures with their totals, delivered and
 * remaining quantities, and cost and sale totals.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleInvoiceItemMarbel
    {
        public long Id { get; set; }
        public Nullable<long> SaleID { get; set; }
        public Nullable<int> Barcode { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public Nullable<decimal> CostRate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public string AMeasure { get; set; }
        public string Measure { get; set; }
        public Nullable<decimal> AFeet { get; set; }
        public Nullable<decimal> Feet { get; set; }
        public Nullable<decimal> Pcs { get; set; }
        public Nullable<decimal> TotalAFeet { get; set; }
        public Nullable<decimal> TotalFeet { get; set; }
        /// <summary>
        /// DeliveredQty and RemainingQty are separate stored columns, so updating one does not
        /// change the other.
        /// </summary>
        public Nullable<decimal> DeliveredQty { get; set; }
        public Nullable<decimal> RemainingQty { get; set; }
        public Nullable<decimal> CostTotal { get; set; }
        public Nullable<decimal> SaleTotal { get; set; }
    }
}
