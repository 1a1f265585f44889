/*
 * Row of a sale report line with barcode, item, size, unit, cost and sale rates, quantity and a
 * nullable date; Barcode is long? here.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleReport
    {
        public long Id { get; set; }
        public Nullable<long> Barcode { get; set; }
        public string Item { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public Nullable<decimal> CostRate { get; set; }
        public Nullable<decimal> SaleRate { get; set; }
        public Nullable<decimal> Qty { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
