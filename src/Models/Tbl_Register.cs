namespace GalsaRa.Models
{
    using System;
    
    public partial class Tbl_Register
    {
        public long Id { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Password holds a salted hash of the password, never the password itself.
        /// </summary>
        public string Password { get; set; }
        public string CNIC { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
        public string Date { get; set; }
        public string Role { get; set; }
        /// <summary>
        /// Salary is nullable for users without one.
        /// </summary>
        public Nullable<decimal> Salary { get; set; }
    }
}
