/*
 * Exercises the marble sale invoice and sale ledger JSON actions the way their pages call them.
 * NewSale inserts a customer and a sale item straight into the database and reads them back
 * through the lookup actions. It then takes the next sale number and saves a two-line invoice.
 * Each test starts from such a sale and then edits, deletes or lists it, reading the results back
 * through the same actions or, where no action exists, from the database. xUnit builds a new
 * instance for each test, so each test has its own client.
 */
using System.Text.Json;
using Xunit;

namespace GalsaRa.Tests
{
    /// <summary>Marble sale invoices (MSale) and the sale ledger (SaleLedger), driven as their pages drive the JSON actions.</summary>
    public class MarbleTests
    {
        readonly Site site = new Site();
        static readonly Random random = new Random();
        /// <summary>
        /// The date is taken once when the class loads, so a run that crosses midnight keeps the
        /// earlier day.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        // A customer (no page makes one) and a sale item, then a marble sale of two lines: 5 ft x 6 pcs and 3 ft x 4 pcs at 10 a foot.
        async Task<(long no, int code, string name)> NewSale(decimal net = 470)
        {
            // Codes are drawn from 100000000 up to int.MaxValue, which gives them nine or ten
            // digits and makes clashes between tests unlikely.
            int code = random.Next(100000000, int.MaxValue), barcode = random.Next(100000000, int.MaxValue);
            string name = Site.Unique("Marble");
            Site.Query("INSERT INTO Tbl_Customer (CCode, CustomerName, CompanyName, Mobile) VALUES (@c, @n, @n, '0300')", ("@c", code), ("@n", name));
            Site.Query("INSERT INTO TblSaleItem (Barcode, Item, CostRate, SaleRate) VALUES (@b, @n, 8, 10)", ("@b", barcode), ("@n", name));
            var item = await site.Json("/Purchase/FetchSaleItemRate", new { Barcode = barcode });
            var customer = await site.Json("/MSale/getCustomerRecord?cid=" + code);
            // The sale number is fetched before saving and used as SaleID for both the header and
            // the lines.
            long no = (await site.Json("/MSale/getSaleId")).GetInt64();
            decimal cost = item.GetProperty("CostRate").GetDecimal(), rate = item.GetProperty("SaleRate").GetDecimal();
            // Line(5, 6, 2) gives 30 total feet, cost 8·30 = 240, sale 10·30 = 300 and 4 pieces
            // remaining. Line(3, 4, 0) gives 12 feet, 96 and 120.
            object Line(decimal feet, decimal pcs, decimal delivered) => new { Id = 0, SaleID = no, Barcode = barcode, Item = name, CostRate = cost, SaleRate = rate, AMeasure = "1x" + feet, Measure = "1x" + feet,
                AFeet = feet, Feet = feet, Pcs = pcs, TotalAFeet = feet * pcs, TotalFeet = feet * pcs, DeliveredQty = delivered, RemainingQty = pcs - delivered, CostTotal = cost * feet * pcs, SaleTotal = rate * feet * pcs };
            // The header sums match the lines: 240 + 96 = 336 and 300 + 120 = 420. Charges is net
            // − 420, so the default net of 470 adds 50, and net 0 gives −420.
            await site.Json("/MSale/SaleSaveInvoice", new { order = new[] { Line(5, 6, 2), Line(3, 4, 0) }, model = new { Id = 0, SaleID = no, CCode = code, CustomerName = customer.GetProperty("CustomerName").GetString(),
                CostAmt = 336, SaleAmt = 420, Discount = 0, TotalAmt = 420, Charges = net - 420, NetTotal = net, Payment = 100, Date = Today, ITime = "10:00" } });
            return (no, code, name);
        }

        // An action's raw answer: an empty body when it found nothing.
        async Task<string> Raw(string path, object body = null) =>
            await (await site.Http.PostAsync(path, System.Net.Http.Json.JsonContent.Create(body ?? new { }))).Content.ReadAsStringAsync();

        Task<JsonElement> Lines(string ctl, long no) => site.Json("/" + ctl + "/fetchSaleItem", new { SaleID = no });

        // A JSON row as the page re-posts it: its fields, dates as yyyy-MM-dd, some changed.
        static Dictionary<string, object> Edit(JsonElement row, params (string, object)[] set)
        {
            // Round-tripping through GetRawText keeps every field of the row under its own name,
            // so the whole row is posted back.
            var d = JsonSerializer.Deserialize<Dictionary<string, object>>(row.GetRawText());
            // Date is appended last, so it overrides a Date pair given in set.
            foreach (var (k, v) in set.Append(("Date", Today))) d[k] = v;
            return d;
        }

        [Fact]
        public async Task MarbleSaleOfTwoLinesIsSaved()
        {
            Assert.Contains("id=\"lines\"", await site.Get("/MSale/Index"));
            var (no, _, name) = await NewSale();
            var invoice = await site.Json("/MSale/getInvIdNo?cid=" + no);
            Assert.Equal(name, invoice.GetProperty("CustomerName").GetString());
            Assert.Equal(470m, invoice.GetProperty("NetTotal").GetDecimal());
            var lines = await Lines("MSale", no);
            Assert.Equal(2, lines.GetArrayLength());
            // This assumes the lines come back in saving order: 5 ft × 6 pcs is 30 feet, 300 at 10
            // a foot, and 6 − 2 = 4 still to deliver.
            Assert.Equal(30m, lines[0].GetProperty("TotalFeet").GetDecimal());
            Assert.Equal(300m, lines[0].GetProperty("SaleTotal").GetDecimal());
            Assert.Equal(4m, lines[0].GetProperty("RemainingQty").GetDecimal());
        }

        [Fact]
        public async Task ReopenedLineIsUpdatedNotAdded()
        {
            var (no, _, _) = await NewSale();
            var invoice = await site.Json("/MSale/getInvIdNo?cid=" + no);
            var lines = await Lines("MSale", no);
            // Both lines keep their Ids, so saving must update them. Delivering all 6 pieces
            // leaves 0 remaining, and the payment of 470 equals the net total.
            var order = new[] { Edit(lines[0], ("DeliveredQty", 6), ("RemainingQty", 0)), Edit(lines[1]) };
            await site.Json("/MSale/SaleSaveInvoice", new { order, model = Edit(invoice, ("Payment", 470)) });
            Assert.Equal(470m, (await site.Json("/MSale/getEditInvoice?vid=" + invoice.GetProperty("Id").GetInt64())).GetProperty("Payment").GetDecimal());
            var after = await Lines("MSale", no);
            Assert.Equal(2, after.GetArrayLength());
            // The edited line is found by Id, not by position, and the count of two shows that no
            // copy was added.
            var line = after.EnumerateArray().Single(l => l.GetProperty("Id").GetInt64() == lines[0].GetProperty("Id").GetInt64());
            Assert.Equal(6m, line.GetProperty("DeliveredQty").GetDecimal());
            Assert.Equal(0m, line.GetProperty("RemainingQty").GetDecimal());
        }

        [Fact]
        public async Task LineIsRemoved()
        {
            var (no, _, _) = await NewSale();
            var lines = await Lines("MSale", no);
            await site.Delete("/MSale/Index", "/MSale/Delete/" + lines[1].GetProperty("Id").GetInt64());
            var after = await Lines("MSale", no);
            // Single requires exactly one line to remain, and it must be the first one.
            Assert.Equal(lines[0].GetProperty("Id").GetInt64(), after.EnumerateArray().Single().GetProperty("Id").GetInt64());
        }

        [Fact]
        public async Task InvoiceIsDeletedWithItsLines()
        {
            var (no, _, _) = await NewSale();
            await site.Delete("/MSale/Index", "/MSale/DeletePreviousInvoice", ("SaleID", no));
            Assert.Equal("", await Raw("/MSale/getInvIdNo?cid=" + no));
            Assert.Equal(0, (await Lines("MSale", no)).GetArrayLength());
        }

        [Fact]
        public async Task InvoiceWithNetTotalZeroIsNotSaved()
        {
            // With net 0 the save must be refused, so afterwards neither the header nor the lines
            // exist.
            var (no, _, _) = await NewSale(net: 0);
            Assert.Equal("", await Raw("/MSale/getInvIdNo?cid=" + no));
            Assert.Equal(0, (await Lines("MSale", no)).GetArrayLength());
        }

        [Fact]
        public async Task LedgerOfAMarbleSaleIsMadeFoundAndDeleted()
        {
            Assert.Contains("id=\"sums\"", await site.Get("/SaleLedger/Index"));
            var (no, code, name) = await NewSale();
            var sale = await site.Json("/SaleLedger/getInvIdNo?cid=" + no);
            // Each sale line becomes a new ledger row (Id 0) issuing 2 pieces, so the two lines
            // issue 4 in total.
            var order = (await Lines("SaleLedger", no)).EnumerateArray().Select(l => Edit(l, ("Id", 0), ("IssueQty", 2))).ToArray();
            // 470 total less 100 paid leaves a balance of 370, and a further payment of 70 leaves
            // a net balance of 300.
            await site.Json("/SaleLedger/SaleSaveInvoice", new { order, model = new { Id = 0, SaleID = no, CCode = code, CustomerName = sale.GetProperty("CustomerName").GetString(),
                Total = 470, Paid = 100, Balance = 370, Payment = 70, NetBalance = 300, Date = Today, ITime = "11:00" } });
            // Searching with the name in upper case checks that the ledger search ignores case.
            var search = new { CCode = code, CustomerName = name.ToUpper() };
            var found = (await site.Json("/SaleLedger/SaleList", search)).EnumerateArray().Single();
            Assert.Equal(300m, found.GetProperty("NetBalance").GetDecimal());
            // No action reads ledger lines back: count them in the database.
            Assert.Equal(4m, Convert.ToDecimal(Site.Query("SELECT SUM(IssueQty) FROM Tbl_SaleInvoiceItemMarbelLedger WHERE SaleID = @s", ("@s", no))));
            await site.Delete("/SaleLedger/Index", "/SaleLedger/DeletePreviousInvoice", ("SaleID", no));
            Assert.Equal(0, (await site.Json("/SaleLedger/SaleList", search)).GetArrayLength());
            Assert.Equal(0, Convert.ToInt32(Site.Query("SELECT COUNT(*) FROM Tbl_SaleInvoiceItemMarbelLedger WHERE SaleID = @s", ("@s", no))));
        }

        [Fact]
        public async Task ListsSearchAndExportShowTheSale()
        {
            var (no, code, name) = await NewSale();
            Assert.Contains(name, (await site.Json("/MSale/SaleList", new { CCode = code, CustomerName = name, Date = Today, DDate = Today })).GetRawText());
            Assert.Contains(name, (await site.Json("/MSale/getInvoice")).GetRawText());
            Assert.Contains(name, (await site.Json("/MSale/getBalanceInvoice")).GetRawText());
            foreach (var ctl in new[] { "MSale", "SaleLedger" })
            {
                Assert.Contains(name, await site.Get($"/{ctl}/List?dt1={Today}&dt2={Today}"));
                Assert.Contains(name, await site.Get($"/{ctl}/ListReport?ccode={code}&dt1={Today}&dt2={Today}"));
                // The export page is only checked for a reference to GetExcelData, and that
                // action's answer must be a JSON array.
                Assert.Contains("GetExcelData", await site.Get($"/{ctl}/ExportToExcelReport"));
                Assert.Equal(JsonValueKind.Array, (await site.Json($"/{ctl}/GetExcelData")).ValueKind);
            }
        }
    }
}
