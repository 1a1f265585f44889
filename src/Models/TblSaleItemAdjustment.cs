/*
 * Row of a stock change for a sale item by barcode, with a description, nullable StockIn and
 * StockOut amounts and a date; Barcode is int? here.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblSaleItemAdjustment
    {
        public long Id { get; set; }
        public Nullable<int> Barcode { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public Nullable<decimal> StockIn { get; set; }
        public Nullable<decimal> StockOut { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
