/*
 * Row of an account record holding a nullable account number, name, contact and address; only Id
 * is non-nullable.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblAccount
    {
        public long Id { get; set; }
        public Nullable<long> AccountNo { get; set; }
        public string AccountName { get; set; }
        public string Contact { get; set; }
        public string Address { get; set; }
    }
}
