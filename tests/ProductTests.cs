/*
 * Drives the product pages of the running site over HTTP the way a browser does. It reads a page,
 * takes its form inputs, changes some of them and posts them back, then finds rows in the returned
 * tables by their leading cells. Form feeds AddItem and Adjust, and Row feeds Stock and
 * Adjustment. Id pulls a record's number out of a row so a test can open that record's edit page
 * or delete it. Barcodes are random for each test, so rows left by other tests or runs rarely
 * match.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace GalsaRa.Tests
{
    public class ProductTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own client and cookie
        /// jar.
        /// </summary>
        readonly Site site = new Site();
        /// <summary>
        /// Gives a random barcode in [1,000,000,000, 2,000,000,000), where the upper bound is
        /// exclusive; AddItem and Adjust also build the batch number as "B" plus this code.
        /// </summary>
        static long Code() => Random.Shared.NextInt64(1_000_000_000, 2_000_000_000);

        // The named inputs of a page's form as a browser posts them, with some values changed.
        static (string, object)[] Form(string page, params (string, object)[] changes)
        {
            // Only inputs whose name attribute comes before a value attribute are captured. Values
            // are HTML-decoded so they post back as typed, and two inputs with the same name make
            // ToDictionary throw.
            var form = Regex.Matches(page, "<input[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => (object)WebUtility.HtmlDecode(m.Groups[2].Value));
            // A change whose key is not on the page is added, so fields the form lacks are still
            // posted.
            foreach (var (k, v) in changes) form[k] = v;
            return form.Select(p => (p.Key, p.Value)).ToArray();
        }

        // The cells of the table row whose first cells are `start`, or null.
        static string[] Row(string page, string start)
        {
            // The start text is escaped, so it matches literally, and it may span several cells
            // such as "11</td><td>name". The lazy match stops at the first closing row tag, and
            // only the first matching row is used.
            var m = Regex.Match(page, "<tr><td>" + Regex.Escape(start) + "</td>.*?</tr>", RegexOptions.Singleline);
            // Cell contents come back raw, links included, which is what Id searches.
            return m.Success ? Regex.Matches(m.Value, "<td>(.*?)</td>", RegexOptions.Singleline).Select(c => c.Groups[1].Value).ToArray() : null;
        }

        /// <summary>
        /// Takes the first digits that follow a slash anywhere in the row, so a link ending "/42"
        /// gives "42"; with no such link it is empty and a later long.Parse throws.
        /// </summary>
        static string Id(string[] row) => Regex.Match(string.Join("", row), @"/(\d+)").Groups[1].Value;

        async Task<string[]> Stock(string k, long code) => Row(await site.Get($"/Product/{k}ItemStock"), code.ToString());

        /// <summary>
        /// The blank form is read first so its hidden inputs go back with the post; the barcode,
        /// batch, rates 10 and 15 and the given stock in hand override the rest.
        /// </summary>
        async Task AddItem(string k, long code, string name, decimal inHand) =>
            await site.Post($"/Product/{k}Item", Form(await site.Get($"/Product/{k}Item"), ("Barcode", code), ("BatchNo", "B" + code), ("Item", name), ("CostRate", 10), ("SaleRate", 15), ("StockInHand", inHand)));

        // Adds (id 0) or edits an adjustment through its page (k: "Stock" or "SaleItem"); returns the page after saving.
        async Task<string> Adjust(string k, long id, long code, decimal stockIn, decimal stockOut, string date) =>
            await site.Post($"/Product/{k}Adjustment", Form(await site.Get($"/Product/{k}Adjustment?Id={id}"), ("Barcode", code), ("BatchNo", "B" + code), ("Item", "x"), ("StockIn", stockIn), ("StockOut", stockOut), ("Date", date)));

        /// <summary>
        /// Finds the adjustment list row whose first cells are the date and then the barcode. The
        /// default range covers every date the tests use, a null barcode filters by the code, and
        /// an empty one sends the filter blank.
        /// </summary>
        async Task<string[]> Adjustment(string k, long code, string date, string from = "2030-01-01", string to = "2040-01-01", string barcode = null) =>
            Row(await site.Get($"/Product/{k}AdjustmentList?Barcode={barcode ?? code.ToString()}&fdate={from}&ldate={to}"), date + "</td><td>" + code);

        /// <summary>
        /// Runs once with "P" and once with "S", the prefix that picks the item routes.
        /// </summary>
        [Theory, InlineData("P"), InlineData("S")]
        public async Task ItemsAreAddedListedEditedDeletedWithTheirStock(string k)
        {
            var code = Code();
            var name = Site.Unique("item");
            await AddItem(k, code, name, 5);
            // Posting Id 0 with a barcode already in use must be refused.
            var duplicate = await site.Post($"/Product/{k}Item", ("Id", 0), ("Barcode", code), ("Item", "again"));
            Assert.Contains("This barcode is already exist!", duplicate);
            Assert.Contains(name, (await site.Json($"/Product/get{k}Item")).EnumerateArray().Select(x => x.GetString()));
            var row = Row(await site.Get($"/Product/{k}ItemList"), code.ToString());
            Assert.Contains(name, row);
            // The stock row ends with the stock in hand, then a cell that holds the same figure
            // for "P" but is empty for "S".
            Assert.Equal(new[] { "5.00", k == "P" ? "5.00" : "" }, (await Stock(k, code)).TakeLast(2));

            // Opening the edit page by the row's Id makes Form post that item's own hidden fields,
            // so the save edits rather than adds.
            var edit = await site.Get($"/Product/{k}Item?Id={Id(row)}");
            // The save answers the list page, so the edited row is read straight from the
            // response.
            var list = await site.Post($"/Product/{k}Item", Form(edit, ("Item", name + "b"), ("StockInHand", 8)));
            Assert.Contains(name + "b", Row(list, code.ToString()));
            Assert.Equal(new[] { "8.00", k == "P" ? "8.00" : "" }, (await Stock(k, code)).TakeLast(2));

            // A plain GET, such as a link from another site, deletes nothing; the list's form post does.
            await site.Http.GetAsync($"/Product/{k}ItemDelete?Id={Id(row)}");
            Assert.NotNull(Row(await site.Get($"/Product/{k}ItemList"), code.ToString()));
            // Delete takes the token from the list page before posting; the page it answers must
            // no longer have the row.
            Assert.Null(Row(await site.Delete($"/Product/{k}ItemList", $"/Product/{k}ItemDelete?Id={Id(row)}"), code.ToString()));
        }

        [Fact]
        public async Task RecipesAreAddedListedEditedDeleted()
        {
            // Codes 11 and 22 are fixed, so the row is found by its first two cells: 11 and the
            // unique name.
            var name = Site.Unique("recipe");
            await site.Post("/Product/RItem", Form(await site.Get("/Product/RItem"), ("PurchaseItemCode", 11), ("PurchaseItem", name), ("SaleItemCode", 22), ("SaleItem", "s"), ("PackQty", 6), ("Pack", 1)));
            var row = Row(await site.Get("/Product/RItemList"), "11</td><td>" + name);
            Assert.Equal("6.00", row[4]);
            var list = await site.Post("/Product/RItem", Form(await site.Get("/Product/RItem?Id=" + Id(row)), ("PackQty", 12)));
            // Cells 2 to 5 are the sale code, the sale item, the new PackQty of 12 and the Pack of
            // 1.
            Assert.Equal(new[] { "22", "s", "12.00", "1.00" }, Row(list, "11</td><td>" + name)[2..6]);
            Assert.Null(Row(await site.Delete("/Product/RItemList", "/Product/RItemDelete?Id=" + Id(row)), "11</td><td>" + name));
        }

        [Fact]
        public async Task PurchaseItemStockCountsAdjustmentsPurchasesAndSales()
        {
            // Stock trace: 10 in hand, plus 7 purchased, minus 2 sold, gives 15. The +5 adjustment
            // makes 20, and editing that same adjustment to 3 out replaces the +5, giving 15 − 3 =
            // 12. Deleting it returns the stock to 15.
            var code = Code();
            await AddItem("P", code, Site.Unique("item"), 10);
            // Purchase and sale invoices are posted straight to their JSON actions, using the
            // barcode as the invoice number.
            await site.Json("/Purchase/POSaveInvoice", new { order = new[] { new { POID = code, Barcode = code, BatchNo = "B" + code, Item = "x", Qty = 7, Rate = 1, Total = 7 } }, model = new { POID = code, VCode = 0, VendorName = "", TotalAmt = 7, Payment = 0, Date = "2031-01-01" } });
            await site.Json("/Sale/SaleSaveInvoice", new { order = new[] { new { SaleID = code, Barcode = code, BatchNo = "B" + code, Item = "x", Qty = 2, SaleTotal = 30 } }, model = new { SaleID = code, TotalAmt = 30, Payment = 0, Date = "2031-01-01", DDate = "2031-01-01" } });

            Assert.Contains("Added Successfully!", await Adjust("Stock", 0, code, 5, 0, "2031-01-02"));
            Assert.Equal("20.00", (await Stock("P", code))[^1]);
            // The new adjustment's row gives its Id, so the next Adjust edits it instead of adding
            // another.
            var row = await Adjustment("Stock", code, "2031-01-02");
            await Adjust("Stock", long.Parse(Id(row)), code, 0, 3, "2031-01-02");
            Assert.Equal("12.00", (await Stock("P", code))[^1]);
            // The list is opened with a range that holds the adjustment so its token can be taken;
            // the delete route carries the barcode and batch as well as the Id.
            await site.Delete($"/Product/StockAdjustmentList?Barcode={code}&fdate=2031-01-01&ldate=2031-01-03", $"/Product/SADelete?Id={Id(row)}&Barcode={code}&BatchNo=B{code}");
            Assert.Equal("15.00", (await Stock("P", code))[^1]);
            Assert.Null(await Adjustment("Stock", code, "2031-01-02"));
        }

        [Fact]
        public async Task SaleItemStockCountsItsAdjustments()
        {
            // Stock trace: 4 in hand plus 6 makes 10; editing the adjustment to 1 out gives 4 − 1
            // = 3; deleting it returns 4.
            var code = Code();
            await AddItem("S", code, Site.Unique("item"), 4);
            await Adjust("SaleItem", 0, code, 6, 0, "2031-01-02");
            Assert.Equal("10.00", (await Stock("S", code))[^1]);
            var row = await Adjustment("SaleItem", code, "2031-01-02");
            await Adjust("SaleItem", long.Parse(Id(row)), code, 0, 1, "2031-01-02");
            Assert.Equal("3.00", (await Stock("S", code))[^1]);
            await site.Delete($"/Product/SaleItemAdjustmentList?Barcode={code}&fdate=2031-01-01&ldate=2031-01-03", $"/Product/SIADelete?Id={Id(row)}&Barcode={code}");
            Assert.Equal("4.00", (await Stock("S", code))[^1]);
            var item = Id(Row(await site.Get("/Product/SItemList"), code.ToString()));
            await site.Post("/Product/SItem", Form(await site.Get("/Product/SItem?Id=" + item), ("Item", "edited")));
            Assert.Equal(new[] { "4.00", "4.00" }, (await Stock("S", code)).TakeLast(2)); // the edit form keeps Stock
        }

        [Theory, InlineData("Stock"), InlineData("SaleItem")]
        public async Task AdjustmentListsFilterByBarcodeAndDates(string k)
        {
            var code = Code();
            // Two adjustments are made two months apart. The March range must show only the first,
            // a different barcode must hide it, and a blank barcode must filter by dates alone.
            await Adjust(k, 0, code, 1, 0, "2033-03-05");
            await Adjust(k, 0, code, 1, 0, "2033-05-05");
            Assert.NotNull(await Adjustment(k, code, "2033-03-05", "2033-03-01", "2033-03-31"));
            Assert.Null(await Adjustment(k, code, "2033-05-05", "2033-03-01", "2033-03-31"));
            Assert.Null(await Adjustment(k, code, "2033-03-05", "2033-03-01", "2033-03-31", (code + 1).ToString()));
            Assert.NotNull(await Adjustment(k, code, "2033-03-05", "2033-03-01", "2033-03-31", ""));
            Assert.Null(await Adjustment(k, code, "2033-05-05", "2033-03-01", "2033-03-31", ""));
        }

        [Fact]
        public async Task StockReportsShowThePeriodsFigures()
        {
            var code = Code();
            // In February there are 9 adjusted in, 2 out and 3 sold, so 5 out and 4 left; the June
            // adjustment of 100 in and 100 out lies outside the period and must not count.
            await AddItem("P", code, Site.Unique("item"), 50);
            await Adjust("Stock", 0, code, 9, 0, "2032-02-10");
            await Adjust("Stock", 0, code, 0, 2, "2032-02-11");
            await Adjust("Stock", 0, code, 100, 100, "2032-06-01");
            await site.Json("/Sale/SaleSaveInvoice", new { order = new[] { new { SaleID = code, Barcode = code, BatchNo = "B" + code, Item = "x", Qty = 3, SaleTotal = 45 } }, model = new { SaleID = code, TotalAmt = 45, Payment = 0, Date = "2032-02-12", DDate = "2032-02-12" } });
            // The first compared cell differs per report: 1.00 for StockReport and the sale's
            // 45.00 for StockSoldReport. The three cells after it are the same in both.
            foreach (var (report, pack) in new[] { ("StockReport", "1.00"), ("StockSoldReport", "45.00") })
            {
                var page = await site.Get($"/Product/{report}?dt1=2032-02-01&dt2=2032-02-28");
                // The heading shows the period as day/month/year.
                Assert.Contains("01/02/2032 to 28/02/2032", page);
                Assert.Equal(new[] { pack, "9.00", "5.00", "4.00" }, Row(page, code.ToString())[8..]);
            }
        }
    }
}
