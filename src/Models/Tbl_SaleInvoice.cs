/*
 * Row of a sale invoice header carrying SaleID and CCode, customer and company names, contact and
 * delivery details, and separate amounts for cost, sale, discount, total, charges, net total and
 * payment.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleInvoice
    {
        public long Id { get; set; }
        public Nullable<long> SaleID { get; set; }
        public Nullable<long> CCode { get; set; }
        public string CustomerName { get; set; }
        public string Company { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string ReceivedBy { get; set; }
        public string PayReceivedBy { get; set; }
        public string GatePass { get; set; }
        public string VehicleNo { get; set; }
        /// <summary>
        /// Each amount is stored on its own; nothing in this class derives NetTotal or TotalAmt
        /// from the others, so code that writes one has to set the related ones too.
        /// </summary>
        public Nullable<decimal> CostAmt { get; set; }
        public Nullable<decimal> SaleAmt { get; set; }
        public Nullable<decimal> Discount { get; set; }
        public Nullable<decimal> TotalAmt { get; set; }
        public Nullable<decimal> Charges { get; set; }
        public Nullable<decimal> NetTotal { get; set; }
        public Nullable<decimal> Payment { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
        public Nullable<System.DateTime> DDate { get; set; }
        public string ITime { get; set; }
    }
}
