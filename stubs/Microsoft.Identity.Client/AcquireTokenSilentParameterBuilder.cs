// Sign-in stand-in for MSAL / Azure AD B2C: the silent sign-in request, a fresh token for an
// account stored on the device or MsalUiRequiredException.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly PublicClientApplication _application;
        private readonly IEnumerable<string> _scopes;
        private readonly IAccount _account;

        internal AcquireTokenSilentParameterBuilder(PublicClientApplication application, IEnumerable<string> scopes, IAccount account)
        {
            _application = application;
            _scopes = scopes;
            _account = account;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return PublicClientApplication.Run(() => _application.SignInSilent(_scopes, _account));
        }
    }
}
