/*
 * Row of a customer with a numeric CCode, names, mobile, address and nullable Debit, Credit and
 * Balance totals; Date is held as a string, not a DateTime.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_Customer
    {
        public long Id { get; set; }
        public Nullable<long> CCode { get; set; }
        public string CustomerName { get; set; }
        public string CompanyName { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
        public Nullable<decimal> Debit { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<decimal> Balance { get; set; }
        public string Date { get; set; }
    }
}
