/*
 * Holds the id and display name of one identity provider.
 */
namespace umbraco.ACSExtensions
{
    public class IdentityProviderInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
