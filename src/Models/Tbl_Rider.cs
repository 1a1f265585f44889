/*
 * Row of a rider with a nullable numeric RCode, a name, a contact and an address.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_Rider
    {
        public long Id { get; set; }
        public Nullable<long> RCode { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string Address { get; set; }
    }
}
