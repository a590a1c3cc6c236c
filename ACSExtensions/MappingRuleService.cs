namespace umbraco.ACSExtensions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// The back office's way to the mapping rules, kept by the XML rules file.
    /// </summary>
    public class MappingRuleService
    {
        private readonly IMappingRuleRepository mappingRuleRepository;

        public MappingRuleService()
        {
            this.mappingRuleRepository = new XmlMappingRuleRepository();
        }

        public MappingRule RetrieveMapping(Guid id)
        {
            return this.mappingRuleRepository.RetrieveMappingRule(id);
        }

        public IEnumerable<MappingRule> RetrieveMappingsByMemberGroup(IdentityProviderInfo identityProvider, MemberGroupInfo memberGroup)
        {
            return this.mappingRuleRepository.RetrieveMappingRulesByMemberGroup(identityProvider, memberGroup);
        }

        /// <summary>
        /// Adds the rule, or edits the one with its id; the store writes a name for every rule, so
        /// one that comes without is named after its claim.
        /// </summary>
        public void AddMapping(MappingRule mappingRule)
        {
            if (string.IsNullOrEmpty(mappingRule.Name))
            {
                mappingRule.Name = mappingRule.ClaimType + ": " + mappingRule.ClaimValue;
            }

            this.mappingRuleRepository.AddMappingRule(mappingRule);
        }

        public void DeleteMapping(Guid id)
        {
            this.mappingRuleRepository.DeleteMappingRule(id);
        }
    }
}
