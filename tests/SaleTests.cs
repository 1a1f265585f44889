/*
 * Covers sale invoices on both the "Sale" and "RSale" routes, which share action names, so several
 * tests run once per prefix. Items and customers are inserted by SQL with 100 in stock and a zero
 * book. Save posts the header, lines and pay mode together as the invoice page does, and Stock,
 * Lines and Invoice read the results back. Totals follow from fixed rates: each unit sells at 10
 * and costs 8, and 5 in charges is added to the net total. Each test deletes its invoice through
 * the delete form.
 */
using System.Text.Json;
using Xunit;

namespace GalsaRa.Tests
{
    public class SaleTests
    {
        readonly Site site = new Site();
        /// <summary>
        /// One generator is shared by the whole class; the assembly disables test parallelization,
        /// so tests draw from it one at a time.
        /// </summary>
        static readonly Random random = new Random();

        static (int, string) Item()
        {
            var (barcode, batch) = (random.Next(100_000_000, 2_000_000_000), Site.Unique("B"));
            // StockInHand and Stock start at 100, the base for every Stock assertion.
            Site.Query("INSERT INTO TblPurchaseItem (Barcode, BatchNo, Item, Unit, CostRate, SaleRate, StockInHand, Stock) VALUES (@b, @n, 'Soap', 'pc', 8, 10, 100, 100)", ("@b", barcode), ("@n", batch));
            return (barcode, batch);
        }

        static long Customer(string name)
        {
            var code = random.Next(100_000_000, 2_000_000_000); // ListReport and getCustomerRecord take an int code
            Site.Query("INSERT INTO Tbl_Customer (CCode, CustomerName, CompanyName, Debit, Credit, Balance) VALUES (@c, @n, 'Co', 0, 0, 0)", ("@c", code), ("@n", name));
            return code;
        }

        /// <summary>
        /// The sale total is 10 × qty and the cost total 8 × qty, matching SaleRate and CostRate.
        /// </summary>
        static object Line(long id, (int, string) item, decimal qty) =>
            new { SaleID = id, Barcode = item.Item1, BatchNo = item.Item2, Item = "Soap", Unit = "pc", CostRate = 8m, SaleRate = 10m, Qty = qty, CostTotal = 8 * qty, SaleTotal = 10 * qty };

        // Saves an invoice as the page does: header fields, lines, pay mode; Id 0 for a new one.
        Task<JsonElement> Save(string c, long id, string date, decimal qty, (int, string)[] items, long Id = 0, long? code = null, string name = null, string paymode = "Debit")
        {
            // For example, qty 3 over two items gives 60, and NetTotal adds the 5 charges for 65;
            // qty 5 gives 105.
            var total = 10 * qty * items.Length;
            // Id 0 saves a new invoice and an existing Id edits it; CCode and the name stay null
            // unless a customer is given.
            var model = new { Id, SaleID = id, CCode = code, CustomerName = name, Company = "Co", Name = "N", GatePass = "G1", CostAmt = 8 * qty * items.Length, SaleAmt = total, Discount = 0m, TotalAmt = total, Charges = 5m, NetTotal = total + 5, Payment = 0m, Date = date, DDate = date, ITime = "10:00" };
            return site.Json($"/{c}/SaleSaveInvoice", new { order = items.Select(i => Line(id, i, qty)).ToArray(), model, paymode });
        }

        /// <summary>
        /// Stock is read through the purchase FetchRate action, by barcode.
        /// </summary>
        async Task<decimal> Stock((int, string) item) => (await site.Json("/Purchase/FetchRate", new { Barcode = item.Item1 })).GetProperty("Stock").GetDecimal();
        Task<JsonElement> Lines(string c, long id) => site.Json($"/{c}/fetchSaleItem", new { SaleID = id });
        /// <summary>
        /// Returns the invoice header by sale number; its Id is what an edit must send back.
        /// </summary>
        Task<JsonElement> Invoice(string c, long id) => site.Json($"/{c}/getInvIdNo?cid={id}");

        [Theory, InlineData("Sale"), InlineData("RSale")]
        public async Task InvoiceIsSavedChangedAndDeletedWithStockFollowing(string c)
        {
            var page = await site.Get($"/{c}/Index");
            Assert.Contains("SaleSaveInvoice", page);
            // Only the RSale page carries the pay mode field.
            Assert.Equal(c == "RSale", page.Contains("id=\"paymode\""));
            var id = (await site.Json($"/{c}/getSaleId")).GetInt64();
            var items = new[] { Item(), Item() };
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            await Save(c, id, today, 3, items);
            Assert.Equal(65m, (await Invoice(c, id)).GetProperty("NetTotal").GetDecimal());
            Assert.Equal(2, (await Lines(c, id)).GetArrayLength());
            // Selling 3 from 100 leaves 97.
            Assert.Equal(97m, await Stock(items[0]));

            // Saving again with another Qty updates the lines in place.
            await Save(c, id, today, 5, items, (await Invoice(c, id)).GetProperty("Id").GetInt64());
            var lines = await Lines(c, id);
            Assert.Equal(new[] { 5m, 5m }, lines.EnumerateArray().Select(l => l.GetProperty("Qty").GetDecimal()));
            // The second save replaces the first quantity: 100 − 5 = 95, not 92.
            Assert.Equal(95m, await Stock(items[1]));
            Assert.Equal(105m, (await Invoice(c, id)).GetProperty("NetTotal").GetDecimal());
            // Without Singleline, the dot stops at line ends, so the barcode cell and the closing
            // 5.00 cell must be on one line.
            Assert.Matches($"<td>{items[0].Item1}</td>.*<td>5.00</td></tr>", await site.Get($"/{c}/SaleReport"));

            // A plain GET, such as a link from another site, deletes nothing; the page's form post does.
            await site.Http.GetAsync($"/{c}/Delete/{lines[1].GetProperty("Id").GetInt64()}");
            Assert.Equal(2, (await Lines(c, id)).GetArrayLength());
            // Deleting the second line through the form leaves one line and puts its 5 back, so
            // the stock returns to 100.
            await site.Delete($"/{c}/Index", $"/{c}/Delete/{lines[1].GetProperty("Id").GetInt64()}");
            Assert.Equal(1, (await Lines(c, id)).GetArrayLength());
            Assert.Equal(100m, await Stock(items[1]));
            await site.Delete($"/{c}/Index", $"/{c}/DeletePreviousInvoice", ("SaleID", id));
            // With the invoice gone, getInvIdNo answers an empty body, which is why Get is used
            // here instead of Json.
            Assert.Equal("", await site.Get($"/{c}/getInvIdNo?cid={id}"));
            Assert.Equal(0, (await Lines(c, id)).GetArrayLength());
            Assert.Equal(100m, await Stock(items[0]));
        }

        [Fact]
        public async Task RetailInvoiceKeepsTheCustomersBookByPaymode()
        {
            var name = Site.Unique("Cust");
            var code = Customer(name);
            var id = (await site.Json("/RSale/getSaleId")).GetInt64();
            var item = new[] { Item() };
            async Task Book(decimal debit, decimal credit)
            {
                var customer = await site.Json($"/RSale/getCustomerRecord?cid={code}");
                Assert.Equal((debit, credit, credit - debit), (customer.GetProperty("Debit").GetDecimal(), customer.GetProperty("Credit").GetDecimal(), customer.GetProperty("Balance").GetDecimal()));
            }
            // The credit of 40 is the 4 × 10 total. A Debit pay mode books the same 40 as debit,
            // so the balance (credit − debit) is 0. Re-saving as Credit clears the debit and
            // leaves 40, and deleting clears both.
            await Save("RSale", id, "2024-03-01", 4, item, 0, code, name, "Debit");
            await Book(40, 40);
            await Save("RSale", id, "2024-03-01", 4, item, (await Invoice("RSale", id)).GetProperty("Id").GetInt64(), code, name, "Credit");
            await Book(0, 40);
            await site.Delete("/RSale/Index", "/RSale/DeletePreviousInvoice", ("SaleID", id), ("CCode", code), ("CustomerName", name));
            await Book(0, 0);
        }

        [Fact]
        public async Task RefusedRetailInvoiceLeavesNoBookRowSoTheNextIsBookedToItsCustomer()
        {
            var (first, second) = (Site.Unique("Cust"), Site.Unique("Cust"));
            var (refused, booked) = (Customer(first), Customer(second));
            var id = (await site.Json("/RSale/getSaleId")).GetInt64();
            // A Total and NetTotal of 0 with a zero-quantity line makes the save be refused.
            var model = new { Id = 0, SaleID = id, CCode = refused, CustomerName = first, TotalAmt = 0m, NetTotal = 0m, Date = "2024-03-01" };
            await site.Json("/RSale/SaleSaveInvoice", new { order = new[] { Line(id, Item(), 0) }, model, paymode = "Debit" });
            // No book row may exist for the refused sale number.
            Assert.Equal(0, Site.Query("SELECT COUNT(*) FROM Tbl_CustomerBook WHERE SaleID = @id", ("@id", id)));
            // The refused save uses up no sale number, so getSaleId still answers the same one,
            // and it is reused below for the other customer.
            Assert.Equal(id, (await site.Json("/RSale/getSaleId")).GetInt64());
            await Save("RSale", id, "2024-03-01", 4, new[] { Item() }, 0, booked, second, "Credit");
            // The balance is the 40 credit alone, so nothing from the refused invoice was booked
            // to this customer.
            Assert.Equal(40m, (await site.Json($"/RSale/getCustomerRecord?cid={booked}")).GetProperty("Balance").GetDecimal());
            await site.Delete("/RSale/Index", "/RSale/DeletePreviousInvoice", ("SaleID", id), ("CCode", booked), ("CustomerName", second));
        }

        [Theory, InlineData("Sale"), InlineData("RSale")]
        public async Task ListsExportAndReportFindTheInvoiceByDatesAndCustomer(string c)
        {
            var name = Site.Unique("Cust");
            var code = Customer(name);
            // Picks a random day from 2200-01-01 up to 29,999 days later, so other invoices rarely
            // fall under the same date filter.
            var day = new DateTime(2200, 1, 1).AddDays(random.Next(0, 30000)).ToString("yyyy-MM-dd");
            var id = (await site.Json($"/{c}/getSaleId")).GetInt64();
            var item = Item();
            await Save(c, id, day, 3, new[] { item }, 0, code, name);
            var row = $"<tr><td>{id}</td><td>{day}</td>";
            Assert.Contains(row, await site.Get($"/{c}/List?dt1={day}&dt2={day}"));
            Assert.Contains(row, await site.Get($"/{c}/ListReport?ccode={code}&dt1={day}&dt2={day}"));
            // Another customer code must not show the row for the same day.
            Assert.DoesNotContain(row, await site.Get($"/{c}/ListReport?ccode={code + 1}&dt1={day}&dt2={day}"));
            // The customer name is sent upper-cased and must still find the invoice, exactly once.
            var found = await site.Json($"/{c}/SaleList", new { CCode = code, CustomerName = name.ToUpper(), Date = day, DDate = day });
            Assert.Equal(id, found.EnumerateArray().Single().GetProperty("SaleID").GetInt64());

            Assert.Contains("GetExcelData", await site.Get($"/{c}/ExportToExcelReport"));
            // The export page calls GetExcelData, which answers a JSON array.
            Assert.Equal(JsonValueKind.Array, (await site.Json($"/{c}/GetExcelData")).ValueKind);

            var report = await site.Get($"/{c}/SaleReport?dt1={day}&dt2={day}");
            Assert.Matches($"<td>{item.Item1}</td>.*<td>3.00</td></tr>", report);
            // Sale's report totals the day at 35.00, which is 3 × 10 plus the 5 charges; RSale's
            // report has no total line.
            if (c == "Sale") Assert.Contains("Total sale: 35.00", report); else Assert.DoesNotContain("Total sale:", report);
            await site.Delete($"/{c}/Index", $"/{c}/DeletePreviousInvoice", ("SaleID", id), ("CCode", code), ("CustomerName", name));
        }
    }
}
