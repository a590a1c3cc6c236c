/*
 * Drives the member mapping pages through a real server. The Site fixture is shared by the class:
 * it records the shipped rules file, starts the site on a free loopback port and waits until it
 * accepts connections. On disposal it stops the server and writes the shipped rules back. Each
 * test empties that rules file and adds rules straight through a repository on it. It then reads
 * the pages over HTTP, or posts their forms back as a browser would, and checks the HTML and the
 * stored rules.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using umbraco.ACSExtensions;
    using Xunit;

    /// <summary>
    /// Serves the site the README's way on a free loopback port, and gives back its shipped rules file at the end.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public readonly string RulesPath;
        public readonly HttpClient Client;
        private readonly string shippedRules;
        private readonly Process server;

        public Site()
        {
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            this.RulesPath = Path.Combine(root, "site/App_Data/mappingRules.xml");
            this.shippedRules = File.ReadAllText(this.RulesPath);
            // Port 0 makes the system pick a free port, and the listener is stopped at once so the
            // server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.server = Process.Start(new ProcessStartInfo("bash", "site/serve.sh " + port) { WorkingDirectory = root, UseShellExecute = false });
            this.Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/members/"), Timeout = TimeSpan.FromMinutes(2) };
            // Poll until a connection succeeds. The filter lets the first 150 failures sleep 200
            // ms each, about 30 seconds in total, and the next failure escapes and fails the
            // fixture.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (tries < 150)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            // kill with its default signal stops the started bash process, and waiting for its
            // exit makes the stop finish before the restore.
            Process.Start("kill", this.server.Id.ToString()).WaitForExit();
            this.server.WaitForExit();
            // Put back the rules file as it was before the tests, since every test rewrites it.
            File.WriteAllText(this.RulesPath, this.shippedRules);
        }
    }

    public class PageTests : IClassFixture<Site>
    {
        private const string ProviderPage = "ViewBusinessIdentityProviderMappings.aspx?identityProviderId=google&identityProviderName=Google";
        private const string MembersPage = "ViewMemberGroupMappings.aspx?identityProviderId=google&identityProviderName=Google&memberGroupId=1&memberGroupName=Members";
        private readonly Site site;
        private readonly XmlMappingRuleRepository repository;

        public PageTests(Site site)
        {
            this.site = site;
            // The fixture is shared, but xUnit builds this class for each test, so each test
            // starts from an empty copy of the file the server reads.
            File.WriteAllText(site.RulesPath, "<mappingRules />");
            this.repository = new XmlMappingRuleRepository(site.RulesPath);
        }

        private MappingRule Add(MemberGroupInfo group, string claimValue)
        {
            return XmlMappingRuleRepositoryTests.Add(this.repository, XmlMappingRuleRepositoryTests.Google, group, claimValue);
        }

        private async Task<string> Post(string url, string page, string button)
        {
            // Collect every hidden and text input, including Web Forms' view state fields, with
            // values decoded from their HTML form. Adding the button's name with any value is what
            // makes Web Forms raise that button's click.
            var fields = Regex.Matches(page, "<input type=\"(?:hidden|text)\"[^>]*>").Cast<Match>()
                .Select(input => new KeyValuePair<string, string>(Attribute(input.Value, "name"), WebUtility.HtmlDecode(Attribute(input.Value, "value"))))
                .Concat(new[] { new KeyValuePair<string, string>(button, "x") });
            var response = await this.site.Client.PostAsync(url, new FormUrlEncodedContent(fields));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        private static string Attribute(string tag, string name)
        {
            // The leading space stops the name from matching the end of a longer attribute name. A
            // missing attribute gives an empty string.
            return Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public async Task ProviderPageListsEveryGroupWithItsRulesOrAnEmptyRow()
        {
            this.Add(XmlMappingRuleRepositoryTests.Members, "admin");

            var html = await this.site.Client.GetStringAsync(ProviderPage);
            Assert.Contains("<h1>Business Identity Providers -> Google</h1>", html);
            // The link's query string is HTML-encoded in the href, so each & appears as &amp;.
            Assert.Contains("<a href='" + WebUtility.HtmlEncode(MembersPage) + "'>Members</a>", html);
            Assert.Contains("&amp;memberGroupId=2&amp;memberGroupName=Editors'>Editors</a>", html);
            Assert.Contains("<td>role</td><td>admin</td>", html);
            // Editors has no rules, so it gets one empty row.
            Assert.Contains("<tr><td></td><td></td><td></td></tr>", html);
            Assert.Equal(2, Regex.Matches(html, "type=\"submit\"").Count);
        }

        [Fact]
        public async Task GroupPageListsThatGroupsRulesOnly()
        {
            this.Add(XmlMappingRuleRepositoryTests.Members, "admin");
            this.Add(XmlMappingRuleRepositoryTests.Editors, "editor");

            var html = await this.site.Client.GetStringAsync(MembersPage);
            Assert.Contains("<h1>Business Identity Providers -> Google -> Members</h1>", html);
            Assert.Contains("<td>role</td><td>admin</td>", html);
            Assert.DoesNotContain("editor", html);
        }

        [Fact]
        public async Task BothPagesShowQuotesAndTagsInARuleAsText()
        {
            this.Add(XmlMappingRuleRepositoryTests.Members, "it's \"x\"<b>");

            foreach (var page in new[] { ProviderPage, MembersPage })
            {
                var html = await this.site.Client.GetStringAsync(page);
                Assert.Contains("<td>role</td><td>" + WebUtility.HtmlEncode("it's \"x\"<b>") + "</td>", html);
                // The rule text is escaped for JavaScript, with the apostrophe and < as
                // backslash-u escapes, and then HTML-encoded into the onclick attribute. Decoding
                // the attribute gives the script back.
                var confirm = WebUtility.HtmlDecode(Attribute(Regex.Match(html, "<input[^>]*DeleteButton[^>]*>").Value, "onclick"));
                Assert.Equal("return confirm(\"confirmdelete 'it\\u0027s \\\"x\\\"\\u003cb\\u003e' mapping rule ?\");", confirm);
            }
        }

        [Fact]
        public async Task DeleteButtonsRemoveTheirRuleOnEitherPage()
        {
            var admin = this.Add(XmlMappingRuleRepositoryTests.Members, "admin");
            var owner = this.Add(XmlMappingRuleRepositoryTests.Members, "owner");

            // ctl00 at both levels names the first group's first rule, which is admin. The
            // response is the page drawn again after the delete.
            var html = await this.Post(ProviderPage, await this.site.Client.GetStringAsync(ProviderPage), "MemberGroupsMappingsRepeater$ctl00$MappingsRepeater$ctl00$DeleteButton");
            Assert.Null(this.repository.RetrieveMappingRule(admin.Id));
            Assert.DoesNotContain("admin", html);
            Assert.Contains("<td>role</td><td>owner</td>", html);

            // The group page has a single repeater, and its first row is now owner.
            html = await this.Post(MembersPage, await this.site.Client.GetStringAsync(MembersPage), "MappingsRepeater$ctl00$DeleteButton");
            Assert.Null(this.repository.RetrieveMappingRule(owner.Id));
            Assert.DoesNotContain("owner", html);
        }

        [Fact]
        public async Task EditButtonOpensTheRuleAndSavingStoresTheChange()
        {
            var rule = this.Add(XmlMappingRuleRepositoryTests.Members, "admin");
            var html = await this.site.Client.GetStringAsync(MembersPage);
            // Hex digits and dashes match a Guid in its default text form, which is how rule.Id
            // prints.
            var editPage = Regex.Match(html, @"EditMemberGroupMapping\.aspx\?mappingId=[-0-9a-f]+").Value;
            Assert.Equal("EditMemberGroupMapping.aspx?mappingId=" + rule.Id, editPage);

            html = await this.Post(editPage, html, "MappingsRepeater$ctl00$EditButton");
            Assert.Contains("value=\"admin\"", html);
            // Swapping the value stands in for typing in the claim value box before SaveButton is
            // posted.
            await this.Post(editPage, html.Replace("value=\"admin\"", "value=\"owner\""), "SaveButton");
            Assert.Equal("owner", this.repository.RetrieveMappingRule(rule.Id).ClaimValue);
        }
    }
}
