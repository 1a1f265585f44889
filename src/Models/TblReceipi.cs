/*
 * Row holding a sale item code and name alongside a purchase item code and name, with nullable
 * pack quantity, pack and stock-in-hand figures.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblReceipi
    {
        public long Id { get; set; }
        public Nullable<int> SaleItemCode { get; set; }
        public string SaleItem { get; set; }
        public Nullable<int> PurchaseItemCode { get; set; }
        public string PurchaseItem { get; set; }
        public Nullable<decimal> PackQty { get; set; }
        public Nullable<decimal> Pack { get; set; }
        public Nullable<decimal> StockInHand { get; set; }
    }
}
