/*
 * Checks the XML rules repository against a temporary file. Each test starts that file as an empty
 * mappingRules root, and Dispose deletes it. The shared provider and group values and the Add
 * helper are internal, so the page tests build rules the same way. Add gives each rule a new Guid
 * and the claim type role, and uses the claim value as its name. The tests cover reads, adding and
 * editing, deleting at each level, and a missing file.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using umbraco.ACSExtensions;
    using Xunit;

    public class XmlMappingRuleRepositoryTests : IDisposable
    {
        internal static readonly IdentityProviderInfo Google = new IdentityProviderInfo { Id = "google", Name = "Google" };
        internal static readonly MemberGroupInfo Members = new MemberGroupInfo { Id = 1, Name = "Members" };
        internal static readonly MemberGroupInfo Editors = new MemberGroupInfo { Id = 2, Name = "Editors" };
        private static readonly IdentityProviderInfo Live = new IdentityProviderInfo { Id = "live", Name = "Live" };
        /// <summary>
        /// GetTempFileName creates an empty file, and the constructor then writes the root element
        /// into it.
        /// </summary>
        private readonly string path = Path.GetTempFileName();
        private readonly XmlMappingRuleRepository repository;

        public XmlMappingRuleRepositoryTests()
        {
            File.WriteAllText(this.path, "<mappingRules />");
            this.repository = new XmlMappingRuleRepository(this.path);
        }

        public void Dispose()
        {
            File.Delete(this.path);
        }

        internal static MappingRule Add(XmlMappingRuleRepository repository, IdentityProviderInfo provider, MemberGroupInfo group, string claimValue)
        {
            var rule = new MappingRule { Id = Guid.NewGuid(), Name = claimValue, ClaimType = "role", ClaimValue = claimValue, IdentityProvider = provider, MemberGroup = group };
            repository.AddMappingRule(rule);
            return rule;
        }

        [Fact]
        public void FirstReadCreatesTheEmptySectionsThenReadsGiveTheGroupsRules()
        {
            // Even a read writes the provider and group sections it looked for, keyed by provider
            // id and group id.
            Assert.Empty(this.repository.RetrieveMappingRulesByMemberGroup(Google, Members));
            var group = XDocument.Load(this.path).Descendants("memberGroup").Single();
            Assert.Equal(new[] { "google", "1" }, new[] { group.Parent.Attribute("id").Value, group.Attribute("id").Value });

            var admin = Add(this.repository, Google, Members, "admin");
            Add(this.repository, Google, Editors, "editor");
            Add(this.repository, Live, Members, "other");
            // A provider id in other case still matches. The result carries the stored provider
            // and group names, though the query gives no name.
            var rule = this.repository.RetrieveMappingRulesByMemberGroup(new IdentityProviderInfo { Id = "GOOGLE" }, Members).Single();
            Assert.Equal(new object[] { admin.Id, "admin", "Google", "Members" }, new object[] { rule.Id, rule.ClaimValue, rule.IdentityProvider.Name, rule.MemberGroup.Name });
            // Providers come back in the order they were first written.
            Assert.Equal(new[] { "google", "live" }, this.repository.RetrieveIdentityProviders().Select(p => p.Id));
        }

        [Fact]
        public void AddWithAKnownIdAndEditChangeTheRuleInPlace()
        {
            var rule = Add(this.repository, Google, Members, "admin");
            rule.ClaimValue = "owner";
            // Adding a rule whose id is already stored replaces it in place. The single rule
            // element checked below shows that no copy is made.
            this.repository.AddMappingRule(rule);
            Assert.Equal("owner", this.repository.RetrieveMappingRule(rule.Id).ClaimValue);

            rule.Name = "renamed";
            rule.ClaimType = "group";
            this.repository.EditMappingRule(rule);
            var stored = this.repository.RetrieveMappingRule(rule.Id);
            Assert.Equal(new[] { "renamed", "group", "owner" }, new[] { stored.Name, stored.ClaimType, stored.ClaimValue });
            Assert.Single(XDocument.Load(this.path).Descendants("mappingRule"));
        }

        [Fact]
        public void DeletesARuleAProviderOrAGroupUnderEveryProvider()
        {
            var admin = Add(this.repository, Google, Members, "admin");
            var editor = Add(this.repository, Google, Editors, "editor");
            Add(this.repository, Live, Members, "other");
            var liveEditor = Add(this.repository, Live, Editors, "reviewer");
            // Each group is listed once, though it sits under two providers.
            Assert.Equal(new[] { Members, Editors }, this.repository.RetrieveMemberGroups());

            this.repository.DeleteMappingRule(admin.Id);
            Assert.Null(this.repository.RetrieveMappingRule(admin.Id));

            // Deleting a group removes it under every provider, along with its rules.
            this.repository.DeleteMemberGroup(Members.Id);
            Assert.Equal(new[] { Editors }, this.repository.RetrieveMemberGroups());

            // Provider ids match without regard to case here too, and the provider's rules are
            // removed with it.
            this.repository.DeleteIdentityProvider("LIVE");
            Assert.Null(this.repository.RetrieveMappingRule(liveEditor.Id));
            Assert.Equal(new[] { "google" }, this.repository.RetrieveIdentityProviders().Select(p => p.Id));
            // Rules of the remaining provider are left in place.
            Assert.NotNull(this.repository.RetrieveMappingRule(editor.Id));
        }

        [Fact]
        public void WithoutARulesFileReadsAreEmptyAndChangesDoNothing()
        {
            // With the file gone, the changes below leave no file behind and every read comes back
            // empty.
            File.Delete(this.path);
            var rule = Add(this.repository, Google, Members, "admin");
            this.repository.EditMappingRule(rule);
            this.repository.DeleteMemberGroup(Members.Id);

            Assert.Empty(this.repository.RetrieveMappingRulesByMemberGroup(Google, Members));
            Assert.Null(this.repository.RetrieveMappingRule(rule.Id));
            Assert.Empty(this.repository.RetrieveIdentityProviders());
            Assert.Empty(this.repository.RetrieveMemberGroups());
            Assert.False(File.Exists(this.path));
        }
    }
}
