/*
 * Checks the profile and payment pages through the same browser-like client. Profiles are posted
 * with the page's anti-forgery token and each field set to its own name plus a unique tag, so any
 * page showing a field can be searched for that text. Ids are read back from links in list rows
 * and reused to open, edit or delete the same record. Payments are matched by the narration in
 * their row's second cell.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace GalsaRa.Tests
{
    public class ProfilePaymentTests
    {
        /// <summary>
        /// Every value posted is the field name followed by the tag, so Address is sent as
        /// "Address" plus the tag.
        /// </summary>
        static readonly string[] Fields = { "Navbar_Name", "Dashboard_Name", "Receipt_Name", "Address", "MobileNo", "Phone", "Details", "Software_Company", "Company_Contact", "Date" };

        /// <summary>Posts a profile form (every field = its name + tag) with the page's token; returns the Index page.</summary>
        static async Task<string> Save(Site site, string path, string tag, long id = 0)
        {
            // The token is read from a GET of the same path, which also sets its cookie before the
            // post; Id 0 creates a profile and a profile's own id edits it.
            var fields = Fields.Select(f => (f, (object)(f + tag))).Append(("Id", id)).Append(("__RequestVerificationToken", Site.Token(await site.Get(path))));
            return await site.Post(path, fields.ToArray());
        }

        /// <summary>
        /// Returns the first Details link after the cell holding Navbar_Name plus the tag; if there
        /// is none, long.Parse throws.
        /// </summary>
        static long ProfileId(string index, string tag) =>
            long.Parse(Regex.Match(index, "<td>Navbar_Name" + tag + "</td>.*?/TblProfiles/Details/(\\d+)", RegexOptions.Singleline).Groups[1].Value);

        /// <summary>
        /// The delete page supplies the token for its own post.
        /// </summary>
        static async Task<string> Delete(Site site, long id) =>
            await site.Delete("/TblProfiles/Delete/" + id, "/TblProfiles/Delete/" + id);

        [Fact]
        public async Task ProfileNamesReachNavbarDashboardAndReceipt()
        {
            var site = await HomeTests.SignedIn();
            // Every listed profile is deleted first, so the one saved next is the only one listed.
            foreach (Match m in Regex.Matches(await site.Get("/TblProfiles/Index"), "/TblProfiles/Delete/(\\d+)"))
                await Delete(site, long.Parse(m.Groups[1].Value));
            var tag = Site.Unique("");
            Assert.Contains("<strong>Navbar_Name" + tag + "</strong>", await Save(site, "/TblProfiles/Create", tag));
            // The dashboard and the printed receipt must show the saved names.
            Assert.Contains("<h2>Dashboard_Name" + tag + "</h2>", await site.Get("/Home/Home"));
            var print = await site.Get("/TblProfiles/Print");
            foreach (var f in new[] { "Receipt_Name", "Address", "MobileNo", "Phone", "Software_Company", "Company_Contact" })
                Assert.Contains(f + tag, print);
        }

        [Fact]
        public async Task ProfileIsSeenEditedAndDeleted()
        {
            var site = new Site();
            var tag = Site.Unique("");
            var id = ProfileId(await Save(site, "/TblProfiles/Create", tag), tag);
            Assert.Contains("<td>Company_Contact" + tag + "</td>", await site.Get("/TblProfiles/Details/" + id));
            Assert.Contains("value=\"Details" + tag + "\"", await site.Get("/TblProfiles/Edit/" + id));
            var edited = Site.Unique("");
            // Saving the edit form keeps the id: the Index row with the new tag links to the same
            // Details page.
            Assert.Equal(id, ProfileId(await Save(site, "/TblProfiles/Edit/" + id, edited, id), edited));
            Assert.Contains("<td>Details" + edited + "</td>", await site.Get("/TblProfiles/Details/" + id));
            // The page answered after the delete must not show the edited tag.
            Assert.DoesNotContain(edited, await Delete(site, id));
        }

        [Fact]
        public async Task ProfilePagesAnswer400WithoutIdAnd404ForUnknownId()
        {
            var http = new Site().Http;
            foreach (var action in new[] { "Details", "Edit" })
            {
                // A request with no id answers 400, and one for an id with no profile, here
                // 987654321, answers 404.
                Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("/TblProfiles/" + action)).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/TblProfiles/" + action + "/987654321")).StatusCode);
            }
        }

        /// <summary>Saves a new payment and returns its id as List shows it.</summary>
        static async Task<long> Pay(Site site, string narration)
        {
            // The save's page must report success. The new id is then read from the edit link in
            // the List row whose cell is the narration.
            Assert.Contains("Payment Save Successfully", await site.Post("/Payment/Index", ("Narration", narration), ("Payment", "12.50")));
            return long.Parse(Regex.Match(await site.Get("/Payment/List"), "<td>" + narration + "</td>.*?/Payment/Index/(\\d+)", RegexOptions.Singleline).Groups[1].Value);
        }

        /// <summary>
        /// A failed match gives an empty string, so a missing row fails the Contains checks that
        /// use it.
        /// </summary>
        static string Row(string page, string narration) =>
            Regex.Match(page, "<tr><td>[^<]*</td><td>" + narration + "</td>.*?</tr>", RegexOptions.Singleline).Value;

        [Fact]
        public async Task PaymentIsSavedWithStatus0AndUpdated()
        {
            var site = new Site();
            var narration = Site.Unique("pay");
            var id = await Pay(site, narration);
            // A new payment lists its 12.50 amount with status 0.
            Assert.Contains("<td>12.50</td><td>0</td>", Row(await site.Get("/Payment/ShareList"), narration));
            var form = await site.Get("/Payment/Index/" + id);
            Assert.Contains("value=\"" + narration + "\"", form);
            // Posting the id with status 0 updates the same payment, and the page says so.
            Assert.Contains("Payment Update Successfully", await site.Post("/Payment/Index", ("Id", id), ("Status", 0), ("Narration", narration + "x"), ("Payment", "20")));
            Assert.Contains("<td>20.00</td><td>0</td>", Row(await site.Get("/Payment/ShareList"), narration + "x"));
        }

        [Fact]
        public async Task PaymentListsShowNewestFirst()
        {
            var site = new Site();
            var (older, newer) = (Site.Unique("pay"), Site.Unique("pay"));
            await Pay(site, older);
            await Pay(site, newer);
            foreach (var page in new[] { await site.Get("/Payment/List"), await site.Get("/Payment/ShareList") })
                Assert.True(page.IndexOf(newer) < page.IndexOf(older) && page.IndexOf(newer) > 0);
        }

        [Fact]
        public async Task UpdateMarksPaymentWithStatus1()
        {
            var site = new Site();
            var narration = Site.Unique("pay");
            var id = await Pay(site, narration);
            // Opening Update for the payment answers a page where its row shows status 1.
            Assert.Contains("<td>1</td>", Row(await site.Get("/Payment/Update/" + id), narration));
        }
    }
}
