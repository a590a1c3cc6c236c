namespace umbraco.ACSExtensions
{
    #region Using Directives

    using System.Configuration;

    #endregion

    public static class ACSExtensionsSettings
    {
        /// <summary>
        /// The virtual path of the rules file, from the application's setting of the same name.
        /// </summary>
        public static string IdentityProvidersMappingRulesPath
        {
            get
            {
                return ConfigurationManager.AppSettings["IdentityProvidersMappingRulesPath"];
            }
        }
    }
}

// XmlMappingRuleRepository names the host's presentation namespace, which holds nothing that this part uses.
namespace umbraco.presentation
{
}
