/*
 * Row with the same account, head, details, name, debit and credit columns as TblExpense but no
 * Date, so entries kept here cannot be filtered by date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblExpenseReport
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
    }
}
