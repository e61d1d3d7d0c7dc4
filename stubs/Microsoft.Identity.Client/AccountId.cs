// Sign-in stand-in for MSAL / Azure AD B2C: an account's id, the user's object id and the tenant
// named in the authority.
namespace Microsoft.Identity.Client
{
    public sealed class AccountId
    {
        public AccountId(string identifier, string objectId, string tenantId)
        {
            Identifier = identifier;
            ObjectId = objectId;
            TenantId = tenantId;
        }

        public string Identifier { get; }

        public string ObjectId { get; }

        public string TenantId { get; }
    }
}
