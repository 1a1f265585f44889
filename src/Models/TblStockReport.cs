/*
 * Row of a stock report line holding barcode, batch, item, size, colour, unit, cost and sale rates
 * and pack quantity, with Stock and SoldStock kept as separate nullable decimals. Its columns
 * match TblStockSoldReport one for one.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblStockReport
    {
        public long Id { get; set; }
        public Nullable<long> Barcode { get; set; }
        public string BatchNo { get; set; }
        public string Item { get; set; }
        public string Size { get; set; }
        public string Colour { get; set; }
        public string Unit { get; set; }
        public Nullable<decimal> CostRate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public Nullable<decimal> PackQty { get; set; }
        public Nullable<decimal> Stock { get; set; }
        public Nullable<decimal> SoldStock { get; set; }
    }
}
