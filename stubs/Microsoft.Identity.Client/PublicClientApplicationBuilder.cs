// Sign-in stand-in for MSAL / Azure AD B2C: builds the client from a client id and the app's
// B2C authority. There is no keychain and no web view, so the keychain group and the redirect
// URI are accepted and not used.
using System;

namespace Microsoft.Identity.Client
{
    public sealed class PublicClientApplicationBuilder
    {
        private readonly string _clientId;
        private string _authority;

        private PublicClientApplicationBuilder(string clientId)
        {
            _clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }
            return new PublicClientApplicationBuilder(clientId);
        }

        // Accounts live in the device storage stand-in, not in a keychain.
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup)
        {
            return this;
        }

        public PublicClientApplicationBuilder WithB2CAuthority(string authorityUri)
        {
            _authority = authorityUri;
            return this;
        }

        // No sign-in page redirects back to the app.
        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri)
        {
            return this;
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication(_clientId, _authority);
        }
    }
}
