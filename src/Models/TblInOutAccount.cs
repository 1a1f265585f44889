/*
 * Row pairing a nullable numeric account code with an account name.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class TblInOutAccount
    {
        public long Id { get; set; }
        public Nullable<long> AccountCode { get; set; }
        public string AccountName { get; set; }
    }
}
