// Sign-in stand-in for MSAL / Azure AD B2C: the interactive sign-in request. Both prompts end at
// the same stand-in sign-in page and there is no window to open it over; WithB2CAuthority sends
// the request through another authority (the password-reset one).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication _application;
        private readonly IEnumerable<string> _scopes;
        private string _authority;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application, IEnumerable<string> scopes)
        {
            _application = application;
            _scopes = scopes;
        }

        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt)
        {
            return this;
        }

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent)
        {
            return this;
        }

        public AcquireTokenInteractiveParameterBuilder WithB2CAuthority(string authorityUri)
        {
            _authority = authorityUri;
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return PublicClientApplication.Run(() => _application.SignInInteractive(_scopes, _authority));
        }
    }
}
