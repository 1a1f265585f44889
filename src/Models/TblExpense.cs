/*
 * Row of an expense entry holding account and account head numbers and names, a person, details,
 * nullable Debit and Credit amounts and a nullable date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblExpense
    {
        public long Id { get; set; }
        public Nullable<long> AccountNo { get; set; }
        public string AccountName { get; set; }
        public Nullable<long> AccountHeadNo { get; set; }
        public string AccountHeadName { get; set; }
        public string Details { get; set; }
        public string Name { get; set; }
        public Nullable<decimal> Debit { get; set; }
        public Nullable<decimal> Credit { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
