/*
 * Row of a payment with a narration, a nullable amount and date, and an int Status whose values
 * this class does not constrain.
 */
namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_Payment
    {
        public long Id { get; set; }
        public string Narration { get; set; }
        public Nullable<int> Status { get; set; }
        public Nullable<decimal> Payment { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
    }
}
