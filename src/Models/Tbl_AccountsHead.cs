/*
 * Row of an accounts head holding a nullable numeric Code and a Name.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_AccountsHead
    {
        public long Id { get; set; }
        public Nullable<long> Code { get; set; }
        public string Name { get; set; }
    }
}
