/*
 * Drives the Home pages over HTTP the way a browser would. A lazily created first account is
 * registered without signing in, and each later account is registered by a client signed in as
 * that first account. That way the tests share one admin, but each test gets its own user. The
 * tests cover sign-in and logout through the userInfo cookie, case rules for names and passwords,
 * editing, deleting, duplicate names and forged cookies. They also check that dashboard figures
 * move with rows inserted straight into the database.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace GalsaRa.Tests
{
    public class HomeTests
    {
        /// <summary>The first account: the test run's database starts empty, so it is registered without signing in.</summary>
        static readonly Lazy<Task<string>> First = new Lazy<Task<string>>(() => Add(new Site()));

        static async Task<string> Add(Site site)
        {
            var name = Site.Unique("user");
            var page = await site.Post("/Home/Registration", ("Username", name), ("Password", "Pass" + name), ("CNIC", "1"), ("Mobile", "2"), ("Address", "Street"), ("Role", "Admin"), ("Salary", "100"));
            // A successful registration answers with the user list, so the new name must appear as
            // a table cell.
            Assert.Contains("<td>" + name + "</td>", page);
            return name;
        }

        /// <summary>
        /// The default password follows the "Pass" + name rule used by Add, so callers pass one
        /// only to try another password.
        /// </summary>
        static Task<string> SignIn(Site site, string name, string password = null) =>
            site.Post("/Home/Login", ("Username", name), ("Password", password ?? "Pass" + name));

        /// <summary>Signs the client in as the first account, registers a new user and returns its name (the password is "Pass" + name).</summary>
        public static async Task<string> Register(Site site)
        {
            // The client signs in first because registering without a session only returns the
            // login page, as WithoutSigningIn… shows.
            await SignIn(site, await First.Value);
            return await Add(site);
        }

        /// <summary>A client signed in as a newly registered user.</summary>
        public static async Task<Site> SignedIn()
        {
            var site = new Site();
            var name = await Register(site);
            Assert.Contains("<table>", await SignIn(site, name));
            return site;
        }

        /// <summary>
        /// Singleline lets .*? cross line breaks, and lazy matching takes the first edit link after
        /// the name's cell. For example, "&lt;td&gt;user7&lt;/td&gt;…/Home/EditReg/42" gives 42.
        /// </summary>
        static long UserId(string page, string name) =>
            long.Parse(Regex.Match(page, "<td>" + name + "</td>.*?/Home/EditReg/(\\d+)", RegexOptions.Singleline).Groups[1].Value);

        [Fact]
        public async Task SignInSetsCookieAndOpensDashboardAndLogoutEndsIt()
        {
            var site = new Site();
            var name = await Register(site);
            // The upper-cased username must still sign in, so name matching ignores case.
            var home = await SignIn(site, name.ToUpperInvariant(), "Pass" + name);
            Assert.Contains("Today's purchase invoices", home);
            // The password is kept only as a salted hash.
            var stored = (string)Site.Query("SELECT Password FROM Tbl_Register WHERE Username = @u", ("@u", name));
            Assert.DoesNotContain("Pass" + name, stored);
            Assert.NotNull(site.Cookies.GetCookies(new Uri(Site.Url))["userInfo"]);
            var login = await site.Get("/Home/Logout");
            Assert.Contains("<h2>Login</h2>", login);
            Assert.Null(site.Cookies.GetCookies(new Uri(Site.Url))["userInfo"]);
            Assert.Contains("<h2>Login</h2>", await site.Get("/Home/Home"));
        }

        [Fact]
        public async Task SignInRefusesWrongOrMiscasedPassword()
        {
            var name = await Register(new Site());
            var site = new Site();
            // The right password in upper case must also fail, because passwords are compared
            // case-sensitively.
            foreach (var password in new[] { "wrong", ("Pass" + name).ToUpperInvariant() })
            {
                Assert.Contains("Invalid Username or Password", await SignIn(site, name, password));
            }
            Assert.Null(site.Cookies.GetCookies(new Uri(Site.Url))["userInfo"]);
        }

        [Fact]
        public async Task UserIsRegisteredEditedAndDeleted()
        {
            var site = new Site();
            var name = await Register(site);
            var id = UserId(await site.Get("/Home/Reg_Details"), name);
            Assert.Contains("value=\"Street\"", await site.Get("/Home/EditReg/" + id));
            var list = await site.Post("/Home/EditReg/" + id, ("Username", name), ("Password", ""), ("CNIC", "1"), ("Mobile", "2"), ("Address", "Road" + name), ("Role", "Clerk"));
            Assert.Contains("<td>Road" + name + "</td><td>Clerk</td>", list);
            // A blank password keeps the old one; a new one replaces it.
            Assert.Contains("<table>", await SignIn(new Site(), name));
            await site.Post("/Home/EditReg/" + id, ("Username", name), ("Password", "x"), ("Role", "Clerk"));
            Assert.Contains("Invalid Username or Password", await SignIn(new Site(), name));
            Assert.Contains("<table>", await SignIn(new Site(), name, "x"));
            // The list page returned after deletion must no longer show the name.
            Assert.DoesNotContain(name, await site.Delete("/Home/Reg_Details", "/Home/Reg_Delete/" + id));
        }

        [Fact]
        public async Task RegisteringTheSameUsernameAgainIsRefused()
        {
            var site = new Site();
            var name = await Register(site);
            // The duplicate is posted in upper case, so the check must ignore case. The list then
            // holds the name exactly once, matched case-insensitively.
            var page = await site.Post("/Home/Registration", ("Username", name.ToUpperInvariant()), ("Password", "other"), ("Role", "Admin"));
            Assert.Contains("This Record Already Exist", page);
            Assert.Single(Regex.Matches(await site.Get("/Home/Reg_Details"), "<td>" + name + "</td>", RegexOptions.IgnoreCase));
        }

        [Fact]
        public async Task WithoutSigningInNoOneOpensTheDashboardOrRegistersChangesOrDeletesAccounts()
        {
            var name = await Register(new Site());
            var id = UserId(await new Site().Get("/Home/Reg_Details"), name);
            var site = new Site();
            // A hand-made userInfo cookie naming a real admin must grant nothing, so the server
            // has to check more than this cookie's text.
            site.Cookies.Add(new Uri(Site.Url), new Cookie("userInfo", "UserName=" + name + "&role=Admin"));
            Assert.Contains("<h2>Login</h2>", await site.Get("/Home/Home"));
            var other = Site.Unique("user");
            Assert.Contains("<h2>Login</h2>", await site.Post("/Home/Registration", ("Username", other), ("Password", "p"), ("Role", "Admin")));
            Assert.Contains("<h2>Login</h2>", await site.Post("/Home/EditReg/" + id, ("Username", name), ("Password", "p"), ("Role", "Clerk")));
            await site.Delete("/Home/Reg_Details", "/Home/Reg_Delete/" + id);
            var list = await site.Get("/Home/Reg_Details");
            Assert.DoesNotContain(other, list);
            Assert.Contains("<td>" + name + "</td>", list);
            // The old password still signs in, which shows the refused edit changed nothing.
            Assert.Contains("<table>", await SignIn(new Site(), name));
        }

        /// <summary>
        /// Reads the number in the cell after a th label; for example,
        /// "&lt;th&gt;Vendors&lt;/th&gt;&lt;td&gt;12&lt;/td&gt;" gives 12. The invariant culture
        /// reads a dot as the decimal point.
        /// </summary>
        static decimal Figure(string page, string label) =>
            decimal.Parse(Regex.Match(page, "<th>" + label + "</th><td>([^<]*)</td>").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public async Task DashboardFiguresFollowTheData()
        {
            var site = await SignedIn();
            string[] labels = { "Products", "Products at stock 5 or less", "Stock adjustments in", "Stock adjustments out", "Today's purchase invoices", "Today's purchase amount", "Today's payments", "Today's balance", "Vendors" };
            var page = await site.Get("/Home/Home");
            // Figures are read before and after the inserts and compared as differences, since
            // other tests write to the same database.
            var before = labels.Select(l => Figure(page, l)).ToArray();
            var today = DateTime.Today;
            Site.Query("INSERT INTO TblPurchaseItem (Item, Stock) VALUES (@i, 3)", ("@i", Site.Unique("item")));
            Site.Query("INSERT INTO TblStockAdjustment (StockIn, StockOut, Date) VALUES (4, 0, @d)", ("@d", today));
            Site.Query("INSERT INTO TblStockAdjustment (StockIn, StockOut, Date) VALUES (0, 2, @d)", ("@d", today));
            Site.Query("INSERT INTO Tbl_PurchaseInvoice (VendorName, Date) VALUES ('v', @d)", ("@d", today));
            Site.Query("INSERT INTO Tbl_VendorBook (VendorName, Credit, Debit, Date) VALUES ('v', 100, 30, @d)", ("@d", today));
            Site.Query("INSERT INTO Tbl_VendorBook (VendorName, Credit, Debit, Date) VALUES ('v', 500, 500, @d)", ("@d", today.AddDays(-1)));
            Site.Query("INSERT INTO Tbl_Vendor (VendorName) VALUES (@v)", ("@v", Site.Unique("vendor")));
            page = await site.Get("/Home/Home");
            var delta = labels.Select((l, i) => Figure(page, l) - before[i]).ToArray();
            // One item at stock 3 (5 or less) raises both product counts. Each adjustment row adds
            // one, and today's credit 100 and debit 30 give purchase amount 100, payments 30 and
            // balance 70. Yesterday's 500/500 row counts nowhere.
            Assert.Equal(new decimal[] { 1, 1, 1, 1, 1, 100, 30, 70, 1 }, delta);
        }
    }
}
