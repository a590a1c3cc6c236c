/*
 * Stores claim mapping rules in an XML file whose tree nests identityProvider elements under a
 * mappingRules root, memberGroup elements under each provider, an or element under each group, and
 * mappingRule elements inside that. Every public method loads the whole file afresh, reads or
 * changes the tree, and saves it back to the same path, so the only state kept between calls is
 * the path. When the file is missing, reads return null or empty lists and writes do nothing. Adds
 * and group lookups call EnsureIdentityProviderSection and then EnsureMemberGroupSection, so the
 * parent elements a rule needs exist before it is placed.
 */
namespace umbraco.ACSExtensions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Web;
    using System.Xml.Linq;

    using umbraco.BusinessLogic;
    using umbraco.presentation;

    #endregion

    public class XmlMappingRuleRepository : IMappingRuleRepository
    {
        /// <summary>
        /// Physical path resolved once in the constructor; every load and save in this class uses
        /// it.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Takes the mapping-rules path from ACSExtensionsSettings at construction time.
        /// </summary>
        public XmlMappingRuleRepository()
            : this(ACSExtensionsSettings.IdentityProvidersMappingRulesPath)
        {
            // default constructor
        }

        public XmlMappingRuleRepository(
            string filePath)
        {
            // The path is mapped here rather than on each call, so a later change to the setting
            // does not affect an existing instance.
            this.filePath = umbraco.IO.IOHelper.MapPath(filePath, false);
        }

        public MappingRule RetrieveMappingRule(Guid id)
        {
            var mappingRulesXml = LoadXml();
            MappingRule mappingRule = null;
            
            if (mappingRulesXml != null)
            {
                // A rule's group and provider come from its ancestors: Parent is the or element,
                // Parent.Parent the memberGroup and Parent.Parent.Parent the identityProvider. Ids
                // are compared ignoring case, since Guid.ToString gives lower case while the file
                // may hold upper case. SingleOrDefault returns null when nothing matches and
                // throws if two rules share the id.
                mappingRule = (from r in mappingRulesXml.Descendants("mappingRule")
                                      .Where(r => r.Attribute("id").Value.Equals(id.ToString(), StringComparison.OrdinalIgnoreCase))
                                  select new MappingRule()
                                  {
                                      Id = new Guid(r.Attribute("id").Value),
                                      Name = r.Attribute("name").Value,
                                      ClaimType = r.Attribute("claimType").Value,
                                      ClaimValue = r.Attribute("claimValue").Value,
                                      MemberGroup = new MemberGroupInfo()
                                          {
                                              Id = int.Parse(r.Parent.Parent.Attribute("id").Value, CultureInfo.InvariantCulture),
                                              Name = r.Parent.Parent.Attribute("name").Value,
                                          },
                                      IdentityProvider = new IdentityProviderInfo()
                                      {
                                          Id = r.Parent.Parent.Parent.Attribute("id").Value,
                                          Name = r.Parent.Parent.Parent.Attribute("name").Value,
                                      }
                                  }).SingleOrDefault();
            }

            return mappingRule;
        }

        public IEnumerable<IdentityProviderInfo> RetrieveIdentityProviders()
        {
            var mappingRulesXml = LoadXml();
            var identityProviders = new List<IdentityProviderInfo>();

            if (mappingRulesXml != null)
            {
                // Lists every identityProvider element in document order, wherever it sits in the
                // tree.
                identityProviders = (from r in mappingRulesXml.Descendants("identityProvider")
                                     select new IdentityProviderInfo()
                                     {
                                         Id = r.Attribute("id").Value,
                                         Name = r.Attribute("name").Value,
                                     }).ToList();
            }

            return identityProviders;
        }

        public IEnumerable<MemberGroupInfo> RetrieveMemberGroups()
        {
            var mappingRulesXml = LoadXml();
            var memberGroups = new List<MemberGroupInfo>();

            if (mappingRulesXml != null)
            {
                // Groups are collected from under every provider, so a group id configured for two
                // providers is found twice, and Distinct then merges entries only as far as
                // MemberGroupInfo's equality allows.
                memberGroups = (from r in mappingRulesXml.Descendants("memberGroup")
                                select new MemberGroupInfo()
                                        {
                                            Id = int.Parse(r.Attribute("id").Value, CultureInfo.InvariantCulture),
                                            Name = r.Attribute("name").Value,
                                        }).Distinct().ToList();
            }

            return memberGroups;
        }

        public IEnumerable<MappingRule> RetrieveMappingRulesByMemberGroup(IdentityProviderInfo identityProvider, MemberGroupInfo memberGroup)
        {
            var mappingRulesXml = LoadXml();
            var mappingRules = new List<MappingRule>();

            if (mappingRulesXml != null)
            {
                // The provider id matches ignoring case, while the group id is an exact string
                // match; for example memberGroup.Id 5 matches only id="5".
                mappingRules = (from r in mappingRulesXml.Descendants("mappingRule")
                  .Where(r => r.Parent.Parent.Parent.Attribute("id").Value.Equals(identityProvider.Id, StringComparison.OrdinalIgnoreCase) &&
                      r.Parent.Parent.Attribute("id").Value == memberGroup.Id.ToString())
                                select new MappingRule()
                                {
                                    Id = new Guid(r.Attribute("id").Value),
                                    Name = r.Attribute("name").Value,
                                    ClaimType = r.Attribute("claimType").Value,
                                    ClaimValue = r.Attribute("claimValue").Value,
                                    MemberGroup = new MemberGroupInfo()
                                    {
                                        Id = int.Parse(r.Parent.Parent.Attribute("id").Value, CultureInfo.InvariantCulture),
                                        Name = r.Parent.Parent.Attribute("name").Value,
                                    },
                                    IdentityProvider = new IdentityProviderInfo()
                                    {
                                        Id = r.Parent.Parent.Parent.Attribute("id").Value,
                                        Name = r.Parent.Parent.Parent.Attribute("name").Value,
                                    }
                                }).ToList();

                // Also reached when both sections exist but hold no rules; the Ensure calls then
                // add nothing, yet the file is still saved. Example: provider "idp1" absent and
                // group 5 requested returns an empty list and leaves in the file a new
                // identityProvider "idp1" holding an empty memberGroup 5.
                if (mappingRules.Count == 0)
                {
                    // mapping rule section may not exist yet, therefore we need to create it on sections that do not exist
                    var identityProviders = EnsureIdentityProviderSection(identityProvider, ref mappingRulesXml);
                    // Must come after EnsureIdentityProviderSection, whose result it searches for
                    // the provider with Single.
                    EnsureMemberGroupSection(identityProvider, memberGroup, ref mappingRulesXml, identityProviders);
                    mappingRulesXml.Save(this.filePath);
                }
            }

            return mappingRules;
        }

        public void AddMappingRule(MappingRule mappingRule)
        {
            // An existing rule with this id turns the add into an edit, which updates only the
            // name and claim fields; the stored provider and group stay as they are even if
            // mappingRule names others.
            var rule = this.RetrieveMappingRule(mappingRule.Id);
            if (rule != null && rule.Id != Guid.Empty)
            {
                // edit rule
                this.EditMappingRule(mappingRule);
            }
            else
            {
                // Loaded again because the document read by RetrieveMappingRule is not kept.
                var mappingRulesXml = LoadXml();

                if (mappingRulesXml != null)
                {
                    // mapping rule section may not exist yet, therefore we need to create it on sections that do not exist
                    var identityProviders = EnsureIdentityProviderSection(mappingRule.IdentityProvider, ref mappingRulesXml);
                    var memberGroups = EnsureMemberGroupSection(mappingRule.IdentityProvider, mappingRule.MemberGroup, ref mappingRulesXml, identityProviders);

                    // Get the list of mappingRules for a member group
                    var orSection = memberGroups.Single(mg => mg.Attribute("id").Value == mappingRule.MemberGroup.Id.ToString()).Element("or");

                    if (orSection == null)
                    {
                        // The new or element is added and then looked up again through
                        // memberGroups, which is a lazy query over the live tree and so sees it.
                        XElement xOrSection = new XElement("or");
                        memberGroups.Single(mg => mg.Attribute("id").Value == mappingRule.MemberGroup.Id.ToString()).Add(xOrSection);
                        orSection = memberGroups.Single(mg => mg.Attribute("id").Value == mappingRule.MemberGroup.Id.ToString()).Element("or");
                    }
 
                    // The Guid is written in its string form, which later lookups compare ignoring
                    // case.
                    XElement mRule = new XElement(
                        "mappingRule",
                        new XAttribute("id", mappingRule.Id),
                        new XAttribute("name", mappingRule.Name),
                        new XAttribute("claimType", mappingRule.ClaimType),
                        new XAttribute("claimValue", mappingRule.ClaimValue));

                    // Add the new rule
                    var mappingRules = orSection.Elements("mappingRule");
                    // A new rule goes right after the last existing rule, so file order follows
                    // insertion order; with no rules it is appended to the or element.
                    if (mappingRules.Count() == 0)
                    {
                        orSection.Add(mRule);
                    }
                    else
                    {
                        mappingRules.Last().AddAfterSelf(mRule);
                    }

                    mappingRulesXml.Save(this.filePath);
                }
            }
        }

        public void EditMappingRule(MappingRule mappingRule)
        {
            var mappingRulesXml = LoadXml();
            
            if (mappingRulesXml != null)
            {
                // Only name, claimType and claimValue change; the rule is never moved to another
                // group or provider. An id with no match leaves the file unsaved, and two rules
                // with the same id make SingleOrDefault throw.
                var rule = mappingRulesXml.Descendants("mappingRule").Where(r => r.Attribute("id").Value.Equals(mappingRule.Id.ToString(), StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                if (rule != null)
                {
                    rule.Attribute("name").Value = mappingRule.Name;
                    rule.Attribute("claimType").Value = mappingRule.ClaimType;
                    rule.Attribute("claimValue").Value = mappingRule.ClaimValue;

                    mappingRulesXml.Save(this.filePath);
                }
            }
        }

        public void DeleteIdentityProvider(string id)
        {
            var mappingRulesXml = LoadXml();

            if (mappingRulesXml != null)
            {
                // Removing the provider element removes its member groups and all their rules with
                // it. The id matches ignoring case; when nothing matches, nothing is saved.
                var identityProviderElement = mappingRulesXml.Descendants("identityProvider").Where(ip => ip.Attribute("id").Value.Equals(id, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();
                if (identityProviderElement != null)
                {
                    identityProviderElement.Remove();
                    mappingRulesXml.Save(this.filePath);
                }
            }
        }

        public void DeleteMemberGroup(int id)
        {
            var mappingRulesXml = LoadXml();

            if (mappingRulesXml != null)
            {
                // Group ids are matched under every provider, so every copy of the group and all
                // its rules are removed. ToList collects the matches first, because removing
                // elements while lazily walking Descendants would cut the walk short.
                var memberGroupsToDelete = mappingRulesXml.Descendants("memberGroup").Where(mg => mg.Attribute("id").Value.Equals(id.ToString())).ToList();
                if (memberGroupsToDelete.Count > 0)
                {
                    foreach (var memberGroupToDelete in memberGroupsToDelete)
                    {
                        memberGroupToDelete.Remove();
                    }

                    mappingRulesXml.Save(this.filePath);
                }
            }
        }

        public void DeleteMappingRule(Guid id)
        {
            var mappingRulesXml = LoadXml();

            if (mappingRulesXml != null)
            {
                // Removing the element takes only that rule; its or and memberGroup parents stay
                // even when left empty.
                var ruleElement = mappingRulesXml.Descendants("mappingRule").Where(r => r.Attribute("id").Value.Equals(id.ToString(), StringComparison.OrdinalIgnoreCase)).SingleOrDefault();
                if (ruleElement != null)
                {
                    ruleElement.Remove();
                    mappingRulesXml.Save(this.filePath);
                }
            }
        }

        /// <summary>
        /// Precondition: identityProviders already contains the provider, or Single throws;
        /// EnsureIdentityProviderSection ensures this. Returns the provider's memberGroup elements,
        /// including one newly added for memberGroup when its id was absent. Changes are made only
        /// in the passed document, and callers save it.
        /// </summary>
        private static IEnumerable<XElement> EnsureMemberGroupSection(IdentityProviderInfo identityProvider, MemberGroupInfo memberGroup, ref XDocument mappingRules, IEnumerable<XElement> identityProviders)
        {
            // get the member group XElements
            var memberGroups = identityProviders
                .Single(ip => ip.Attribute("id").Value.Equals(identityProvider.Id, StringComparison.OrdinalIgnoreCase))
                .Elements("memberGroup");

            // if the member group doesn't already exist, we must add it
            if (!memberGroups.Any(mg => mg.Attribute("id").Value == memberGroup.Id.ToString()))
            {
                var mgXml = new XElement(
                    "memberGroup",
                    new XAttribute("id", memberGroup.Id),
                    new XAttribute("name", memberGroup.Name));

                // first add the new xml node as a child of the identity provider section
                if (memberGroups.Count() == 0)
                {
                    // A provider with no groups gets the new group as a child; otherwise it is
                    // placed right after the last existing group.
                    identityProviders.Single(ip => ip.Attribute("id").Value.Equals(identityProvider.Id, StringComparison.OrdinalIgnoreCase)).Add(mgXml);
                }
                else
                {
                    memberGroups.Last().AddAfterSelf(mgXml);
                }

                // now update the member group object with all children
                memberGroups = mappingRules
                    .Element("mappingRules")
                    .Elements("identityProvider")
                    .Single(ip => ip.Attribute("id").Value.Equals(identityProvider.Id, StringComparison.OrdinalIgnoreCase))
                    .Elements("memberGroup");
            }

            return memberGroups;
        }

        /// <summary>
        /// Adds an identityProvider element when no provider with that id (ignoring case) exists,
        /// placing it after the last provider or, when there are none, at the end of the root.
        /// Returns the root's provider elements. The root must be named mappingRules, or Element
        /// returns null and the call throws.
        /// </summary>
        private static IEnumerable<XElement> EnsureIdentityProviderSection(IdentityProviderInfo identityProvider, ref XDocument mappingRules)
        {
            // get all of the identity XElements, check if our element exists or not
            var identityProviders = mappingRules.Element("mappingRules").Elements("identityProvider");
            if (!identityProviders.Any(ip => ip.Attribute("id").Value.Equals(identityProvider.Id, StringComparison.OrdinalIgnoreCase)))
            {
                // if it doesn't exist, we need to create it
                var ipXml = new XElement(
                    "identityProvider",
                    new XAttribute("id", identityProvider.Id),
                    new XAttribute("name", identityProvider.Name));

                if (identityProviders.Count() == 0)
                {
                    mappingRules.Element("mappingRules").Add(ipXml);
                }
                else
                {
                    identityProviders.Last().AddAfterSelf(ipXml);
                }

                identityProviders = mappingRules.Element("mappingRules").Elements("identityProvider");
            }

            return identityProviders;
        }

        private XDocument LoadXml()
        {
            // A missing file yields null, which every public method treats as nothing stored; no
            // file is created here.
            if (System.IO.File.Exists(filePath))
            {
                return XDocument.Load(this.filePath);
            }

            return null;
        }
    }
}
