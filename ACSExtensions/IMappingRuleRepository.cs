/*
 * Declares the storage contract for claim mapping rules grouped under identity providers and
 * member groups: lookups by rule id or by provider-and-group pair, listings of providers and
 * groups, add and edit, and deletion at each level.
 */
namespace umbraco.ACSExtensions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

   public interface IMappingRuleRepository
    {
        MappingRule RetrieveMappingRule(Guid id);

        IEnumerable<IdentityProviderInfo> RetrieveIdentityProviders();

        IEnumerable<MemberGroupInfo> RetrieveMemberGroups();

        IEnumerable<MappingRule> RetrieveMappingRulesByMemberGroup(IdentityProviderInfo identityProvider, MemberGroupInfo memberGroup);

        void AddMappingRule(MappingRule mappingRule);

        void EditMappingRule(MappingRule mappingRule);

        void DeleteIdentityProvider(string id);

        void DeleteMemberGroup(int id);

        void DeleteMappingRule(Guid id);
    }
}
