// Sign-in stand-in for MSAL / Azure AD B2C: a stored account with the environment and tenant
// taken from the authority (https://host/tfp/tenant/policy or https://host/tenant/policy).
using System;

namespace Microsoft.Identity.Client
{
    internal sealed class Account : IAccount
    {
        internal Account(StoredAccount stored, string authority)
        {
            Username = stored.Username;
            Uri.TryCreate(authority ?? string.Empty, UriKind.Absolute, out var uri);
            Environment = uri?.Host;
            var tenantId = TenantOf(uri);
            var identifier = tenantId == null ? stored.ObjectId : stored.ObjectId + "." + tenantId;
            HomeAccountId = new AccountId(identifier, stored.ObjectId, tenantId);
        }

        public string Username { get; }

        public string Environment { get; }

        public AccountId HomeAccountId { get; }

        private static string TenantOf(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var first = segments.Length > 0 && segments[0] == "tfp" ? 1 : 0;
            return segments.Length > first ? segments[first] : null;
        }
    }
}
