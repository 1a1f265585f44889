/*
 * Row of a purchase invoice header carrying POID and VCode, vendor and factory names, contact and
 * receiving details, gate pass, vehicle, and purchase, discount, total and payment amounts.
 */
namespace GalsaRa.Models
{
    using System;
    

    public partial class Tbl_PurchaseInvoice
    {
        public long Id { get; set; }
        public Nullable<long> POID { get; set; }
        public Nullable<long> VCode { get; set; }
        public string VendorName { get; set; }
        public string Factory { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string ReceivedBy { get; set; }
        public string PayReceivedBy { get; set; }
        public string GatePass { get; set; }
        public string VehicleNo { get; set; }
        public Nullable<decimal> PurchaseAmt { get; set; }
        public Nullable<decimal> Discount { get; set; }
        public Nullable<decimal> TotalAmt { get; set; }
        public Nullable<decimal> Payment { get; set; }
        /// <summary>
        /// Date and DDate are nullable DateTime values while CDate and ITime are plain strings, so
        /// only the first two sort and compare as dates.
        /// </summary>
        public Nullable<System.DateTime> Date { get; set; }
        public Nullable<System.DateTime> DDate { get; set; }
        public string CDate { get; set; }
        public string ITime { get; set; }
    }
}
