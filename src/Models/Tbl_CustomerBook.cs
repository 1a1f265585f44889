/*
 * Row of a customer book entry carrying CCode and SaleID, both also on Tbl_SaleInvoice, with
 * narrations, a gate pass, nullable Debit and Credit amounts and a nullable date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_CustomerBook
    {
        public long Id { get; set; }
        public Nullable<long> SaleID { get; set; }
        public Nullable<long> CCode { get; set; }
        public string Customer { get; set; }
        public string Company { get; set; }
        public string Narrations { get; set; }
        public string GatePass { get; set; }
        public Nullable<decimal> Debit { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
