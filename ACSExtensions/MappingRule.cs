namespace umbraco.ACSExtensions
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Maps a claim of an identity provider to a member group.
    /// </summary>
    public class MappingRule
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ClaimType { get; set; }

        public string ClaimValue { get; set; }

        public IdentityProviderInfo IdentityProvider { get; set; }

        public MemberGroupInfo MemberGroup { get; set; }
    }
}
