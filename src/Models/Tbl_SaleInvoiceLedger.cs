/*
 * Row repeating the Tbl_SaleInvoice header fields from SaleID through VehicleNo, but with Total,
 * Paid, Balance, Payment and NetBalance amounts instead of the cost and sale figures, plus a
 * nullable Date and a string ITime.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_SaleInvoiceLedger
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
        /// These five amounts are independent nullable columns; the class does not derive Balance
        /// or NetBalance.
        /// </summary>
        public Nullable<decimal> Total { get; set; }
        public Nullable<decimal> Paid { get; set; }
        public Nullable<decimal> Balance { get; set; }
        public Nullable<decimal> Payment { get; set; }
        public Nullable<decimal> NetBalance { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
        public string ITime { get; set; }
    }
}
