/*
 * Row with exactly the columns of TblStockReport, from barcode and batch through the rates, pack
 * quantity, Stock and SoldStock, kept in its own DbSet with its own Id.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblStockSoldReport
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
