/*
 * Row of display and contact text, such as navbar, dashboard and receipt names and phone numbers;
 * every field but Id is a string, Date included.
 */
namespace GalsaRa.Models
{
    public partial class TblProfile
    {
        public long Id { get; set; }
        public string Navbar_Name { get; set; }
        public string Dashboard_Name { get; set; }
        public string Receipt_Name { get; set; }
        public string Address { get; set; }
        public string MobileNo { get; set; }
        public string Phone { get; set; }
        public string Details { get; set; }
        public string Software_Company { get; set; }
        public string Company_Contact { get; set; }
        public string Date { get; set; }
    }
}
