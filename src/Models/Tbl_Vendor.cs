/*
 * Row of a vendor shaped like Tbl_Customer: a numeric VCode, vendor and factory names, mobile,
 * address, nullable Debit, Credit and Balance, and a string Date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_Vendor
    {
        public long Id { get; set; }
        public Nullable<long> VCode { get; set; }
        public string VendorName { get; set; }
        public string FactoryName { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
        public Nullable<decimal> Debit { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<decimal> Balance { get; set; }
        public string Date { get; set; }
    }
}
