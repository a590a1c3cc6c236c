/*
 * Checks the mapping rule tasks against a rules file in the test output folder, and checks the
 * log4net setup read from that folder's config. Saving takes a pipe-separated alias of provider
 * id, provider name, group id, group name, claim type and claim value. It files the rule under its
 * provider and group and sets ReturnUrl to the rule's edit page. Deleting takes the rule's id as
 * its alias. The log test starts the logger twice around back-dated files to see which ones the
 * second start clears.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using log4net;
    using log4net.Config;
    using umbraco;
    using Xunit;

    public class MappingRuleTasksTests
    {
        // Where the tests' App.config points the rules file, as the example's points it at the site's.
        private static readonly string RulesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rules.xml");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an empty rules
        /// file.
        /// </summary>
        public MappingRuleTasksTests()
        {
            File.WriteAllText(RulesPath, "<mappingRules />");
        }

        private static MappingRuleTasks Save(string alias)
        {
            var task = new MappingRuleTasks { UserId = 0, Alias = alias };
            task.Save();
            return task;
        }

        [Fact]
        public void SaveStoresTheRuleUnderItsProviderAndGroupAndReturnsItsEditPage()
        {
            var first = Save("google|Google|1|Members|role|admin");
            Save("google|Google|1|Members|role|owner");

            var rules = XDocument.Load(RulesPath).Descendants("mappingRule").ToList();
            Assert.Equal(new[] { "role admin", "role owner" }, rules.Select(r => r.Attribute("claimType").Value + " " + r.Attribute("claimValue").Value));
            // The rule's parent is a list element, so the group is two levels up and the provider
            // is three levels up.
            Assert.Equal(new[] { "Members", "Google" }, new[] { rules[0].Parent.Parent.Attribute("name").Value, rules[0].Parent.Parent.Parent.Attribute("name").Value });
            // The second save reuses the existing group section instead of adding another.
            Assert.Equal(rules[0].Parent, rules[1].Parent);
            Assert.Equal("members/EditMemberGroupMapping.aspx?mappingId=" + rules[0].Attribute("id").Value, first.ReturnUrl);
        }

        [Fact]
        public void DeleteRemovesThatRuleAndLeavesTheOthers()
        {
            var first = Save("google|Google|1|Members|role|admin");
            Save("google|Google|2|Editors|role|editor");

            // The rule id is read back from ReturnUrl as the text after its '='.
            new MappingRuleTasks { Alias = first.ReturnUrl.Split('=')[1] }.Delete();
            Assert.Equal("editor", XDocument.Load(RulesPath).Descendants("mappingRule").Single().Attribute("claimValue").Value);
        }

        [Fact]
        public void AShortSaveAliasOrADeleteAliasThatIsNoGuidThrows()
        {
            // Five fields leave no claim value, so reading the sixth field fails.
            Assert.Throws<IndexOutOfRangeException>(() => Save("google|Google|1|Members|role"));
            Assert.Throws<FormatException>(() => new MappingRuleTasks { Alias = "admin" }.Delete());
        }

        [Fact]
        public void AppenderOpensANewFolderAndClearsItsLogsUnusedForAMonth()
        {
            var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            if (Directory.Exists(logs))
            {
                Directory.Delete(logs, true);
            }

            var config = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));
            XmlConfigurator.Configure(config);
            LogManager.GetLogger(this.GetType()).Info("first run");
            // Shutdown closes the appenders, so the files below can be written and the next
            // Configure starts fresh.
            LogManager.Shutdown();

            var old = Path.Combine(logs, "example.log20261001");
            var recent = Path.Combine(logs, "example.log20261101");
            var another = Path.Combine(logs, "another.log");
            foreach (var file in new[] { old, recent, another })
            {
                File.WriteAllText(file, string.Empty);
            }

            // Setting the access time a day past a month puts this file just over the age limit.
            // another.log gets the same age but must survive, because it is not one of the
            // appender's dated files.
            File.SetLastAccessTime(old, DateTime.Now.AddMonths(-1).AddDays(-1));
            File.SetLastAccessTime(another, DateTime.Now.AddMonths(-1).AddDays(-1));
            XmlConfigurator.Configure(config);
            LogManager.GetLogger(this.GetType()).Info("second run");
            LogManager.Shutdown();

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(another));
            Assert.Contains("second run", File.ReadAllText(Path.Combine(logs, "example.log")));
        }
    }
}
