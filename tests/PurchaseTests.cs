/*
 * Exercises purchase invoices through the site's JSON actions and checks their effect on item
 * stock and on the vendor's book. Each test instance inserts its own vendor with a zero book by
 * SQL, and Item inserts purchase items with 5 in stock, so every asserted figure starts from known
 * values. Save posts the order lines and the invoice header together, and passing an existing
 * invoice Id makes it an edit. Invoice, Lines, Stock and Book read the invoice, its lines, a
 * batch's stock and the vendor's figures back from the site.
 */
using System.Text.Json;
using Xunit;

namespace GalsaRa.Tests
{
    public class PurchaseTests
    {
        readonly Site site = new Site();
        /// <summary>
        /// A new code is drawn for each test, since xUnit builds an instance per test, so a test's
        /// Book figures count only its own invoices.
        /// </summary>
        readonly long vcode = Random.Shared.Next(100_000_000, 2_000_000_000);
        readonly string vendor = Site.Unique("Vendor");

        /// <summary>
        /// The vendor row is inserted directly with Debit, Credit and Balance at 0, the starting
        /// point of every Book assertion.
        /// </summary>
        public PurchaseTests() =>
            Site.Query("INSERT INTO Tbl_Vendor (VCode, VendorName, FactoryName, Mobile, Address, Debit, Credit, Balance) VALUES (@v, @n, 'Mill', '0300', 'Town', 0, 0, 0)", ("@v", vcode), ("@n", vendor));

        // A purchase item of its own barcode and batch, with 5 in hand; returns (barcode, batch).
        static (int, string) Item()
        {
            var (barcode, batch) = (Random.Shared.Next(100_000_000, 2_000_000_000), Site.Unique("B"));
            // Both StockInHand and Stock start at 5, the base that every Stock assertion adds to.
            Site.Query("INSERT INTO TblPurchaseItem (Barcode, BatchNo, Item, Size, Colour, Unit, CostRate, SaleRate, PackQty, StockInHand, Stock) VALUES (@b, @n, 'Soap', 'L', 'Red', 'Pc', 5, 8, 12, 5, 5)", ("@b", barcode), ("@n", batch));
            return (barcode, batch);
        }

        /// <summary>
        /// Total is qty × rate, for example 4 × 2.5 = 10.
        /// </summary>
        static object Line(long poid, (int barcode, string batch) item, decimal qty, decimal rate = 5) =>
            new { POID = poid, Barcode = item.barcode, BatchNo = item.batch, Item = "Soap", Size = "L", Rate = rate, SaleRate = 8, Qty = qty, Total = qty * rate };

        async Task<long> NewPoid() => (await site.Json("/Purchase/getPoNo")).GetInt64();

        /// <summary>
        /// PurchaseAmt is the total plus 1, less a Discount of 1. An id of 0 saves a new invoice,
        /// and an existing Id replaces that invoice.
        /// </summary>
        Task<JsonElement> Save(long poid, object[] lines, decimal total, decimal payment, long id = 0, string date = "2031-03-15") =>
            site.Json("/Purchase/POSaveInvoice", new
            {
                order = lines,
                model = new { Id = id, POID = poid, VCode = vcode, VendorName = vendor, Factory = "Mill", GatePass = "G1", PurchaseAmt = total + 1, Discount = 1, TotalAmt = total, Payment = payment, Date = date, DDate = date, ITime = "10:00" }
            });

        async Task<decimal> Stock(string batch) => (await site.Json("/Purchase/FetchRateBatchNo", new { BatchNo = batch })).GetProperty("Stock").GetDecimal();

        // getInvIdNo answers an empty body when there is no such invoice.
        async Task<JsonElement?> Invoice(long poid)
        {
            var text = await site.Post("/Purchase/getInvIdNo", ("vid", poid));
            // An empty body means no such invoice and gives null; anything else is parsed as JSON.
            return text == "" ? null : JsonDocument.Parse(text).RootElement;
        }

        async Task<JsonElement[]> Lines(long poid) => (await site.Json("/Purchase/fetchPoItem", new { POID = poid })).EnumerateArray().ToArray();

        async Task<decimal[]> Book()
        {
            var v = await site.Json("/Purchase/getVendorRecord", new { vid = vcode });
            // Returns debit, credit and balance, in the order the assertions list them.
            return new[] { v.GetProperty("Debit").GetDecimal(), v.GetProperty("Credit").GetDecimal(), v.GetProperty("Balance").GetDecimal() };
        }

        [Fact]
        public async Task SavingRecordsInvoiceLinesStockAndOneBookRow()
        {
            var (a, b) = (Item(), Item());
            var poid = await NewPoid();
            // The lines total 10 × 5 + 4 × 2.5 = 60, or 59 after discount, with 20 paid. Stock
            // goes from 5 to 15 and from 5 to 9, and the book shows 20 debit, 59 credit and a 39
            // balance.
            await Save(poid, new[] { Line(poid, a, 10), Line(poid, b, 4, 2.5m) }, 59, 20);
            var invoice = (await Invoice(poid)).Value;
            Assert.Equal(59, invoice.GetProperty("TotalAmt").GetDecimal());
            Assert.Equal(new[] { 10m, 4m }, (await Lines(poid)).Select(l => l.GetProperty("Qty").GetDecimal()).OrderDescending());
            Assert.Equal(15, await Stock(a.Item2));
            Assert.Equal(9, await Stock(b.Item2));
            Assert.Equal(new[] { 20m, 59m, 39m }, await Book());

            // Re-saving with the invoice's Id and 50 paid replaces the book figures (balance 59 −
            // 50 = 9). Stock stays at 15 rather than the lines being added again.
            await Save(poid, new[] { Line(poid, a, 10), Line(poid, b, 4, 2.5m) }, 59, 50, invoice.GetProperty("Id").GetInt64());
            Assert.Equal(new[] { 50m, 59m, 9m }, await Book());
            Assert.Equal(15, await Stock(a.Item2));
        }

        [Fact]
        public async Task NewBatchOfABarcodeAddsAPurchaseItem()
        {
            var (barcode, _) = Item();
            var batch = Site.Unique("N");
            var poid = await NewPoid();
            // The barcode is already known but the batch is not stored yet; the save must add an
            // item for that batch with cost rate 7 and stock 6.
            await Save(poid, new[] { Line(poid, (barcode, batch), 6, 7) }, 42, 0);
            var added = await site.Json("/Purchase/FetchRateBatchNo", new { BatchNo = batch });
            Assert.Equal(barcode, added.GetProperty("Barcode").GetInt64());
            Assert.Equal(7, added.GetProperty("CostRate").GetDecimal());
            Assert.Equal(6, added.GetProperty("Stock").GetDecimal());
        }

        [Fact]
        public async Task InvoiceWithNoAmountIsNotSaved()
        {
            var item = Item();
            var poid = await NewPoid();
            // A total of 0 with one line stores nothing, and the stock stays at 5.
            await Save(poid, new[] { Line(poid, item, 3) }, 0, 0);
            Assert.Null(await Invoice(poid));
            Assert.Empty(await Lines(poid));
            Assert.Equal(5, await Stock(item.Item2));
        }

        [Fact]
        public async Task EditingChangesStockByTheDifferenceAndRemovingALineTakesItOut()
        {
            var (a, b) = (Item(), Item());
            var poid = await NewPoid();
            await Save(poid, new[] { Line(poid, a, 10), Line(poid, b, 4) }, 70, 0);
            var id = (await Invoice(poid)).Value.GetProperty("Id").GetInt64();
            // Cutting a's quantity from 10 to 7 moves its stock from 15 to 12, changing it by the
            // difference only.
            await Save(poid, new[] { Line(poid, a, 7), Line(poid, b, 4) }, 55, 0, id);
            Assert.Equal(12, await Stock(a.Item2));

            var lineB = (await Lines(poid)).Single(l => l.GetProperty("Barcode").GetInt32() == b.Item1);
            // Deleting b's line by its line Id, with the Index page's token, takes its 4 back out
            // of stock: 9 becomes 5.
            await site.Delete("/Purchase/Index", "/Purchase/Delete/" + lineB.GetProperty("Id").GetInt64());
            Assert.Equal(5, await Stock(b.Item2));
            // After saving a alone for 35 (7 × 5), one line remains and the book holds only the 35
            // credit.
            await Save(poid, new[] { Line(poid, a, 7) }, 35, 0, id);
            Assert.Single(await Lines(poid));
            Assert.Equal(new[] { 0m, 35m, 35m }, await Book());
        }

        [Fact]
        public async Task DeletingTheInvoiceTakesStockAndBookRowOut()
        {
            var item = Item();
            var poid = await NewPoid();
            await Save(poid, new[] { Line(poid, item, 8) }, 40, 10);
            // Deleting by POID, vendor code and name removes the invoice, takes its 8 out of stock
            // and removes its book row, so all three figures return to 0.
            await site.Delete("/Purchase/Index", "/Purchase/DeletePreviousInvoice", ("POID", poid), ("VCode", vcode), ("VendorName", vendor));
            Assert.Null(await Invoice(poid));
            Assert.Equal(5, await Stock(item.Item2));
            Assert.Equal(new[] { 0m, 0m, 0m }, await Book());
        }

        [Fact]
        public async Task ListAndSearchByVendorAndDates()
        {
            var item = Item();
            var poid = await NewPoid();
            await Save(poid, new[] { Line(poid, item, 2) }, 10, 0, date: "2031-03-15");
            var cell = "<td>" + poid + "</td>";
            // List filters by vendor code, by date range or by both; with a vendor code of 0, or
            // none, the dates alone still find the invoice.
            Assert.Contains(cell, await site.Get("/Purchase/List?vcode=" + vcode));
            Assert.Contains(cell, await site.Get("/Purchase/List?vcode=" + vcode + "&dt1=2031-03-01&dt2=2031-03-31"));
            Assert.DoesNotContain(cell, await site.Get("/Purchase/List?vcode=" + vcode + "&dt1=2031-04-01&dt2=2031-04-30"));
            Assert.Contains(cell, await site.Get("/Purchase/List?vcode=0&dt1=2031-03-15&dt2=2031-03-15"));
            // With no vendor code the dates still filter.
            Assert.Contains(cell, await site.Get("/Purchase/List?dt1=2031-03-15&dt2=2031-03-15"));
            Assert.DoesNotContain(cell, await site.Get("/Purchase/List?dt1=2031-04-01&dt2=2031-04-30"));

            var search = new { VCode = vcode, VendorName = vendor, Date = "2031-03-01", DDate = "2031-03-31" };
            // PoList must return exactly this one invoice, since Single throws on none or several.
            Assert.Equal(poid, (await site.Json("/Purchase/PoList", search)).EnumerateArray().Single().GetProperty("POID").GetInt64());
            // The with expression copies the anonymous search object with April dates, which must
            // find nothing.
            Assert.Empty((await site.Json("/Purchase/PoList", search with { Date = "2031-04-01", DDate = "2031-04-30" })).EnumerateArray());
            var page = await site.Get("/Purchase/Index");
            // The Index page must carry the script that posts invoices.
            Assert.Contains("/Purchase/POSaveInvoice", page);
            Assert.Contains("function post(", page);
        }
    }
}
