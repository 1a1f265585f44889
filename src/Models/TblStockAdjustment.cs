/*
 * Row shaped like TblSaleItemAdjustment with an added BatchNo: barcode, item, description,
 * nullable StockIn and StockOut amounts, and a nullable date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblStockAdjustment
    {
        public long Id { get; set; }
        public Nullable<int> Barcode { get; set; }
        public string BatchNo { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public Nullable<decimal> StockIn { get; set; }
        public Nullable<decimal> StockOut { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
