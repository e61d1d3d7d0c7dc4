// Sign-in stand-in for MSAL / Azure AD B2C: what a sign-in hands back, the unsigned access and
// id tokens with their expiry, the account and the token's claims.
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Identity.Client
{
    public sealed class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, DateTimeOffset expiresOn, string idToken, IAccount account,
            string uniqueId, IEnumerable<string> scopes, ClaimsPrincipal claimsPrincipal)
        {
            AccessToken = accessToken;
            ExpiresOn = expiresOn;
            IdToken = idToken;
            Account = account;
            UniqueId = uniqueId;
            Scopes = scopes;
            ClaimsPrincipal = claimsPrincipal;
        }

        public string AccessToken { get; }

        public DateTimeOffset ExpiresOn { get; }

        public string IdToken { get; }

        public IAccount Account { get; }

        // The signed-in user's object id.
        public string UniqueId { get; }

        public IEnumerable<string> Scopes { get; }

        public ClaimsPrincipal ClaimsPrincipal { get; }
    }
}
