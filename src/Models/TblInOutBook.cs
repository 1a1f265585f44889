/*
 * Row carrying an AccountCode and AccountName like TblInOutAccount, plus a person, a detail,
 * nullable PayIn and PayOut amounts and a nullable date.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblInOutBook
    {
        public long Id { get; set; }
        public Nullable<long> AccountCode { get; set; }
        public string AccountName { get; set; }
        public string NamePerson { get; set; }
        public string Detail { get; set; }
        public Nullable<decimal> PayIn { get; set; }
        public Nullable<decimal> PayOut { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
