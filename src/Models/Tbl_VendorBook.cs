/*
 * Row of a vendor book entry carrying POID and VCode, both also on Tbl_PurchaseInvoice, with
 * vendor and factory names, narrations, a gate pass, nullable Debit and Credit amounts and a date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_VendorBook
    {
        public long Id { get; set; }
        public Nullable<long> POID { get; set; }
        public Nullable<long> VCode { get; set; }
        public string VendorName { get; set; }
        public string Factory { get; set; }
        public string Narrations { get; set; }
        public string GatePass { get; set; }
        public Nullable<decimal> Debit { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
