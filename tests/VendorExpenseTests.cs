/*
 * Drives the running site through the Site helper for vendors, vendor book entries, cash accounts,
 * cash register entries and expense postings, and checks pages by substring and regex and JSON
 * lists by field. Tests mostly build their own rows from random nine-digit codes and Site.Unique
 * names, then read them back through list, form and report pages. For vendors, vendor book rows
 * and cash register rows, one endpoint both adds and edits: Id 0 adds a row, and an existing id
 * updates it. Date filters are checked both ways, with one range that holds the row and one that
 * does not.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace GalsaRa.Tests
{
    public class VendorExpenseTests
    {
        readonly Site site = new Site();
        /// <summary>
        /// Next's upper bound is exclusive, so codes run from 100,000,000 to 999,999,998 and always
        /// have nine digits.
        /// </summary>
        static long Code() => Random.Shared.Next(100_000_000, 999_999_999);

        /// <summary>
        /// Fetches the JSON array at path and returns the first element whose field, as text,
        /// equals value as text, so a long id matches a numeric property; with no match it returns
        /// a default JsonElement, and an element lacking the field throws.
        /// </summary>
        async Task<JsonElement> Find(string path, string field, object value) =>
            (await site.Json(path)).EnumerateArray().FirstOrDefault(x => x.GetProperty(field).ToString() == value.ToString());

        /// <summary>
        /// Creates a vendor with Id 0 and a random code, then finds it by name in the vendor list,
        /// returning the code and that JSON row.
        /// </summary>
        async Task<(long, JsonElement)> NewVendor(string name)
        {
            var code = Code();
            await site.Post("/Vendor/Create", ("Id", 0), ("VCode", code), ("VendorName", name), ("FactoryName", "F"), ("Mobile", Site.Unique("03")), ("Address", "A"));
            return (code, await Find("/Vendor/getVendor", "VendorName", name));
        }

        [Fact]
        public async Task VendorsAreCreatedListedEditedAndDeleted()
        {
            var name = Site.Unique("Vendor");
            var (code, v) = await NewVendor(name);
            var id = v.GetProperty("Id").GetInt64();
            // The create form suggests the next VCode, and it must exceed the code just used.
            var next = Regex.Match(await site.Get("/Vendor/Create"), "name=\"VCode\" type=\"text\" value=\"(\\d+)\"").Groups[1].Value;
            Assert.True(long.Parse(next) > code);
            Assert.Contains(name, await site.Get("/Vendor/Index"));
            var mobile = v.GetProperty("Mobile").GetString();
            // Upper-casing the name still trips the duplicate check, so vendor names compare
            // without case.
            Assert.Contains("Vendor name is already exist!", await site.Post("/Vendor/Create", ("Id", 0), ("VCode", code), ("VendorName", name.ToUpper()), ("Mobile", Site.Unique("03"))));
            // A fresh name with the stored mobile is rejected too, so mobile numbers must be
            // unique on their own.
            Assert.Contains("Mobile No. is already exist!", await site.Post("/Vendor/Create", ("Id", 0), ("VCode", code), ("VendorName", Site.Unique("Other")), ("Mobile", mobile)));

            // Passing the id to Create opens the edit form filled with the stored vendor.
            var form = await site.Get("/Vendor/Create?Id=" + id);
            Assert.Contains("value=\"" + name + "\"", form);
            Assert.Contains("name=\"Balance\" type=\"hidden\"", form);
            // Balance 2.00 here is Credit 3.00 minus Debit 1.00; the stored Balance is read back
            // below.
            Assert.Contains("Vendor updated successfully!", await site.Post("/Vendor/Create", ("Id", id), ("VCode", code), ("VendorName", name), ("FactoryName", "F2"), ("Mobile", mobile), ("Address", "New"), ("Debit", "1.00"), ("Credit", "3.00"), ("Balance", "2.00"), ("Date", "2031-01-01")));
            v = await Find("/Vendor/getVendor", "Id", id);
            Assert.Equal(("New", "F2", 2m, "2031-01-01"), (v.GetProperty("Address").GetString(), v.GetProperty("FactoryName").GetString(), v.GetProperty("Balance").GetDecimal(), v.GetProperty("Date").GetString()));

            // Delete returns the index page, which must no longer list the vendor.
            Assert.DoesNotContain(name, await site.Delete("/Vendor/Index", "/Vendor/Delete?Id=" + id));
        }

        [Fact]
        public async Task VendorBookEntriesRecomputeTheVendorAndTheListFilters()
        {
            var name = Site.Unique("Book");
            var (code, _) = await NewVendor(name);
            // Id 0 adds a book row for the vendor; an existing row id edits that row instead.
            Task<string> Entry(long id, string narr, decimal debit, decimal credit) => site.Post("/Vendor/VendorBook", ("Id", id), ("POID", 0), ("VCode", code), ("VendorName", name), ("Factory", "F"),
                ("GatePass", "G"), ("Narrations", narr), ("Debit", debit), ("Credit", credit), ("Date", "2031-02-10"));
            // Reads the vendor's running totals back by VCode after each book change.
            async Task<(decimal, decimal, decimal)> Totals() { var v = await Find("/Vendor/getVendor", "VCode", code); return (v.GetProperty("Debit").GetDecimal(), v.GetProperty("Credit").GetDecimal(), v.GetProperty("Balance").GetDecimal()); }
            await Entry(0, "paid", 100, 0);
            await Entry(0, "goods", 0, 250);
            // Balance is credit minus debit: 250 − 100 = 150.
            Assert.Equal((100m, 250m, 150m), await Totals());

            var list = await site.Get($"/Vendor/VendorBookList?dt1=2031-02-01&dt2=2031-02-28&code={code}");
            // Takes the first VendorBook link after the narration text; since . skips newlines,
            // the text and its link must sit on one line of the list.
            string Id(string narr) => Regex.Match(list, narr + ".*?VendorBook/(\\d+)").Groups[1].Value;
            // Both rows fall in February, so the name cell appears exactly twice, and a March
            // range shows none.
            Assert.Equal(2, Regex.Matches(list, $"<td>{name}</td>").Count);
            Assert.DoesNotContain(name, await site.Get($"/Vendor/VendorBookList?dt1=2031-03-01&dt2=2031-03-28&code={code}"));
            Assert.Contains("value=\"goods\"", await site.Get("/Vendor/VendorBook?Id=" + Id("goods")));

            // Editing goods from 250 to 300 recomputes the vendor: credit 300, balance 300 − 100 =
            // 200.
            await Entry(long.Parse(Id("goods")), "goods", 0, 300);
            Assert.Equal((100m, 300m, 200m), await Totals());
            // Deleting the paid row drops its 100 debit, leaving (0, 300, 300).
            await site.Delete($"/Vendor/VendorBookList?dt1=2031-02-01&dt2=2031-02-28&code={code}", $"/Vendor/VendorBookD?Id={Id("paid")}&VCode={code}&VendorName={name}");
            Assert.Equal((0m, 300m, 300m), await Totals());
        }

        [Fact]
        public async Task CashAccountsAreNumberedListedAndDeleted()
        {
            // DefaultIfEmpty makes max 0 when no accounts exist, so the first new account is then
            // expected as 1.
            var max = (await site.Json("/Expense/getAccount")).EnumerateArray().Select(a => a.GetProperty("AccountCode").GetInt64()).DefaultIfEmpty().Max();
            var (first, second) = (Site.Unique("Cash"), Site.Unique("Cash"));
            // Account codes come from the server, one past the current highest: max + 1, then max
            // + 2.
            Assert.Contains(first + " Save Successfully!", await site.Post("/Expense/AccountSave", ("AccountName", first)));
            Assert.Contains(second, await site.Post("/Expense/AccountSave", ("AccountName", second)));
            Assert.Equal(max + 1, (await Find("/Expense/getAccount", "AccountName", first)).GetProperty("AccountCode").GetInt64());
            var b = await Find("/Expense/getAccount", "AccountName", second);
            Assert.Equal(max + 2, b.GetProperty("AccountCode").GetInt64());
            // The JSON Id joins the path as its raw text; the returned page must show the message
            // and no longer hold the deleted name.
            var page = await site.Delete("/Expense/Account", "/Expense/Delete?Id=" + b.GetProperty("Id"));
            Assert.Contains("Delete Account Successfully!", page);
            Assert.DoesNotContain(second, page);
        }

        [Fact]
        public async Task CashRegisterEntriesAreAddedEditedAndFiltered()
        {
            var (code, person) = (Code(), Site.Unique("Person"));
            // id is an object so that both 0 and the id text taken from the list page can be sent.
            Task<string> Entry(object id, decimal payOut) => site.Post("/Expense/Expense", ("Id", id), ("AccountCode", code), ("AccountName", "Till"), ("NamePerson", person),
                ("Detail", "tea"), ("PayIn", 500), ("PayOut", payOut), ("Date", "2031-04-05"));
            Assert.Contains("Added Sucessfully!", await Entry(0, 120));
            var list = await site.Get("/Expense/List?dt1=2031-04-01&dt2=2031-04-30");
            // The row's last cell is PayIn minus PayOut: 500 − 120 = 380.
            Assert.Contains($"<td>{person}</td><td>tea</td><td>500.00</td><td>120.00</td><td>380.00</td>", list);
            var id = Regex.Match(list, person + ".*?Expense/Expense/(\\d+)").Groups[1].Value;
            Assert.Contains("value=\"" + person + "\"", await site.Get("/Expense/Expense?Id=" + id));
            Assert.Contains("Updated Sucessfully!", await Entry(id, 200));
            // After the edit, 500 − 200 = 300; a one-day range with both ends on the entry date
            // still finds the row.
            Assert.Contains($"<td>{person}</td><td>tea</td><td>500.00</td><td>200.00</td><td>300.00</td>", await site.Get("/Expense/List?dt1=2031-04-05&dt2=2031-04-05"));
            Assert.DoesNotContain(person, await site.Get("/Expense/List?dt1=2031-05-01&dt2=2031-05-30"));

            Assert.Contains(person, await site.Get($"/Expense/ListReport?acc={code}&dt1=2031-04-01&dt2=2031-04-30"));
            // ListReport filters on account code, so the next code up shows nothing.
            Assert.DoesNotContain(person, await site.Get($"/Expense/ListReport?acc={code + 1}&dt1=2031-04-01&dt2=2031-04-30"));
            // A lower-cased name still matches, so the name report ignores case.
            Assert.Contains(person, await site.Get($"/Expense/NameListReport?acc={person.ToLower()}&dt1=2031-04-01&dt2=2031-04-30"));
            // Only the name as a table cell is checked for the out-of-range May report.
            Assert.DoesNotContain($"<td>{person}</td>", await site.Get($"/Expense/NameListReport?acc={person}&dt1=2031-05-01&dt2=2031-05-30"));
            Assert.DoesNotContain(person, await site.Delete("/Expense/List?dt1=2031-04-05&dt2=2031-04-05", "/Expense/DeleteExp?ID=" + id));
        }

        [Fact]
        public async Task AnExpenseWritesADebitAndASwappedCreditRow()
        {
            var (acc, head, accName, headName, who) = (Code(), Code(), Site.Unique("Acc"), Site.Unique("Head"), Site.Unique("Who"));
            // The account and the head are inserted straight into the database with parameters, so
            // the posting below can refer to existing codes.
            Site.Query("INSERT INTO TblAccount (AccountNo, AccountName) VALUES (@no, @name)", ("@no", acc), ("@name", accName));
            Site.Query("INSERT INTO Tbl_AccountsHead (Code, Name) VALUES (@code, @name)", ("@code", head), ("@name", headName));
            // The head lookup by code returns one JSON object, not an array.
            Assert.Equal(headName, (await site.Json("/TblExpense/getAccountHeadRecord?vid=" + head)).GetProperty("Name").GetString());
            // Only Debit is posted, yet the expense is booked under both the account and the head.
            Assert.Contains("Added Sucessfully!", await site.Post("/TblExpense/Index", ("Id", 0), ("AccountNo", acc), ("AccountName", accName), ("AccountHeadNo", head),
                ("AccountHeadName", headName), ("Name", who), ("Details", "rent"), ("Debit", 75), ("Date", "2031-06-07")));

            var range = "&dt1=2031-06-01&dt2=2031-06-30";
            var debit = await site.Get($"/TblExpense/ExpenseAccountReport?acc={acc}{range}");
            // Under the account, the row shows the account then the head with 75.00 debit and 0.00
            // credit; under the head, the next line expects the sides swapped, 0.00 debit and
            // 75.00 credit.
            Assert.Contains($"<td>{acc}</td><td>{accName}</td><td>{head}</td><td>{headName}</td><td>{who}</td><td>rent</td><td>75.00</td><td>0.00</td>", debit);
            Assert.Contains($"<td>{head}</td><td>{headName}</td><td>{acc}</td><td>{accName}</td><td>{who}</td><td>rent</td><td>0.00</td><td>75.00</td>", await site.Get($"/TblExpense/ExpenseAccountReport?acc={head}{range}"));
            Assert.DoesNotContain(who, await site.Get($"/TblExpense/ExpenseAccountReport?acc={acc}&dt1=2031-07-01&dt2=2031-07-30"));
            // The full report lists both rows, so the name appears twice.
            Assert.Equal(2, Regex.Matches(await site.Get("/TblExpense/ExpenseReport?" + range), who).Count);
            Assert.DoesNotContain(who, await site.Get("/TblExpense/ExpenseReport?dt1=2031-07-01&dt2=2031-07-30"));

            // Builds the delete path from the first Index link after the name in the account
            // report, which is the debit row.
            var delete = "/TblExpense/Delete?ID=" + Regex.Match(debit, who + ".*?Index/(\\d+)").Groups[1].Value;
            // A plain GET, such as a link from another site, deletes nothing; the report's form post does.
            await site.Http.GetAsync(delete);
            Assert.Equal(2, Regex.Matches(await site.Get("/TblExpense/ExpenseReport?" + range), who).Count);
            await site.Delete("/TblExpense/ExpenseReport?" + range, delete);
            // Deleting one id removes one row; the credit row stays, so the name appears once.
            Assert.Single(Regex.Matches(await site.Get("/TblExpense/ExpenseReport?" + range), who));
        }
    }
}
