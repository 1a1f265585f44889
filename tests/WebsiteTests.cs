/*
 * Opens each plain page and checks that it renders its own heading inside the shared layout, which
 * carries the logout link; the root path serves the login form with a Password field.
 */
using Xunit;

namespace GalsaRa.Tests
{
    public class WebsiteTests
    {
        [Fact]
        public async Task PlainPagesRenderInsideTheLayout()
        {
            var site = new Site();
            foreach (var (path, heading) in new[] { ("/Website/Index", "Welcome"), ("/Website/Gallery", "Gallery"), ("/Website/AboutUs", "About us"), ("/Website/ContactUs", "Contact us"), ("/Home/Index", "Home"), ("/Home/Check", "Check") })
            {
                var page = await site.Get(path);
                Assert.Contains("<h2>" + heading + "</h2>", page);
                Assert.Contains("href=\"/Home/Logout\"", page);
            }
            var login = await site.Get("/");
            Assert.Contains("name=\"Password\"", login);
        }
    }
}
