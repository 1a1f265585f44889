using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaRa.Tests
{
    /// <summary>
    /// The running site, reached over HTTP like a browser (cookies kept, redirects followed), and
    /// the SQL Server stand-in behind it for rows that no page of the site creates.
    /// </summary>
    public class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("GALSARA_URL") ?? "http://127.0.0.1:8080";
        public static readonly string Sql = Environment.GetEnvironmentVariable("GALSARA_SQL")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=FinalDistributionDb;User ID=sa;Password=sa";

        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly HttpClient Http;

        public Site(bool followRedirects = true)
        {
            Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = followRedirects })
            {
                BaseAddress = new Uri(Url),
                Timeout = TimeSpan.FromMinutes(5)
            };
        }

        public async Task<string> Get(string path)
        {
            var response = await Http.GetAsync(path);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, path + " answered " + (int)response.StatusCode + ": " + body);
            return body;
        }

        public async Task<string> Post(string path, params (string, object)[] fields)
        {
            var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, Convert.ToString(f.Item2, System.Globalization.CultureInfo.InvariantCulture))));
            var response = await Http.PostAsync(path, form);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, path + " answered " + (int)response.StatusCode + ": " + body);
            return body;
        }

        /// <summary>Posts a JSON body to a JSON action and parses its answer.</summary>
        public async Task<JsonElement> Json(string path, object body = null)
        {
            var content = new StringContent(JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json");
            var response = await Http.PostAsync(path, content);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, path + " answered " + (int)response.StatusCode + ": " + text);
            return JsonDocument.Parse(text).RootElement;
        }

        /// <summary>The anti-forgery token of the form on a page, with its cookie kept by the client.</summary>
        public static string Token(string page) =>
            Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        /// <summary>Posts a delete as the pages do: a form with the anti-forgery token of the page that offers it.</summary>
        public async Task<string> Delete(string page, string path, params (string, object)[] fields) =>
            await Post(path, fields.Append(("__RequestVerificationToken", Token(await Get(page)))).ToArray());

        /// <summary>Runs parameterized SQL through the stand-in; returns the first column of the first row.</summary>
        public static object Query(string sql, params (string, object)[] parameters)
        {
            using var connection = new SqlConnection(Sql);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return command.ExecuteScalar();
        }

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
