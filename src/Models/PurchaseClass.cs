/*
 * Bundles a list of purchase invoices with a list of invoice items; both lists stay null until
 * assigned.
 */
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace GalsaRa.Models
{
    public class PurchaseClass
    {
        public List<Tbl_PurchaseInvoice> invo { get; set; } 
        public List<Tbl_PurchaseInvoiceItem> inv_item { get; set; }
    }
}
