/*
 * A plain holder for a forest, a domain, a tenant id and an identity provider kind.
 */
namespace Dravenor.Vuem.Common.Libraries
{
    public class DirectoryContext
    {
        public DirectoryContext() { }

        public string Forest { get; set; }
        public string Domain { get; set; }
        public string TenantId { get; set; }
        public IdentityProviderType IdentityProvider;
    }
}
