/*
 * Entity Framework context that exposes one DbSet per table entity for querying and saving, with
 * its model taken from separate mapping metadata rather than built from these classes. Each
 * instance connects through a named connection string. All the sets share that instance's change
 * tracking, so rows added to several sets are written together by one SaveChanges call on the same
 * context.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace GalsaRa.Models
{
    public partial class FinalDistributionDbEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework require a connection string with exactly this
        /// name in the configuration file; if none is found, using the context fails instead of
        /// falling back to a database chosen by convention.
        /// </summary>
        public FinalDistributionDbEntities()
            : base("name=FinalDistributionDbEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building a model from these classes by
            // convention, so the context only works when the named connection string supplies its
            // mapping metadata.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Tbl_AccountsHead> Tbl_AccountsHead { get; set; }
        public virtual DbSet<Tbl_Customer> Tbl_Customer { get; set; }
        public virtual DbSet<Tbl_CustomerBook> Tbl_CustomerBook { get; set; }
        public virtual DbSet<Tbl_Payment> Tbl_Payment { get; set; }
        public virtual DbSet<Tbl_PurchaseInvoice> Tbl_PurchaseInvoice { get; set; }
        public virtual DbSet<Tbl_Register> Tbl_Register { get; set; }
        public virtual DbSet<Tbl_Rider> Tbl_Rider { get; set; }
        public virtual DbSet<Tbl_SaleInvoice> Tbl_SaleInvoice { get; set; }
        public virtual DbSet<Tbl_SaleInvoiceItem> Tbl_SaleInvoiceItem { get; set; }
        public virtual DbSet<Tbl_SaleInvoiceItemMarbel> Tbl_SaleInvoiceItemMarbel { get; set; }
        public virtual DbSet<Tbl_SaleInvoiceItemMarbelLedger> Tbl_SaleInvoiceItemMarbelLedger { get; set; }
        public virtual DbSet<Tbl_SaleInvoiceLedger> Tbl_SaleInvoiceLedger { get; set; }
        public virtual DbSet<Tbl_SaleReport> Tbl_SaleReport { get; set; }
        public virtual DbSet<Tbl_Vendor> Tbl_Vendor { get; set; }
        public virtual DbSet<Tbl_VendorBook> Tbl_VendorBook { get; set; }
        public virtual DbSet<TblAccount> TblAccounts { get; set; }
        public virtual DbSet<TblExpense> TblExpenses { get; set; }
        public virtual DbSet<TblExpenseReport> TblExpenseReports { get; set; }
        public virtual DbSet<TblInOutAccount> TblInOutAccounts { get; set; }
        public virtual DbSet<TblInOutBook> TblInOutBooks { get; set; }
        public virtual DbSet<TblProfile> TblProfiles { get; set; }
        public virtual DbSet<TblPurchaseItem> TblPurchaseItems { get; set; }
        public virtual DbSet<TblReceipi> TblReceipis { get; set; }
        public virtual DbSet<TblSaleItem> TblSaleItems { get; set; }
        public virtual DbSet<TblSaleItemAdjustment> TblSaleItemAdjustments { get; set; }
        public virtual DbSet<TblStockAdjustment> TblStockAdjustments { get; set; }
        public virtual DbSet<TblStockReport> TblStockReports { get; set; }
        public virtual DbSet<TblStockSoldReport> TblStockSoldReports { get; set; }
        public virtual DbSet<Tbl_PurchaseInvoiceItem> Tbl_PurchaseInvoiceItem { get; set; }
    }
}
