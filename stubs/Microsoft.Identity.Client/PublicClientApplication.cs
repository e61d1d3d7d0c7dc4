// Sign-in stand-in for MSAL / Azure AD B2C: the client itself. The interactive sign-in signs in
// the e-mail in TELTEREX_SIGNIN (unset or empty: the user closed the page); with
// TELTEREX_SIGNIN_FORGOT=1 the app's own authority answers "forgot password" (AADB2C90118) and
// any other authority, such as the password-reset one, signs in. A silent sign-in works for an
// account that is stored on the device. It makes no key and checks no password.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        private const string SignInVariable = "TELTEREX_SIGNIN";
        private const string NameVariable = "TELTEREX_SIGNIN_NAME";
        private const string ForgotVariable = "TELTEREX_SIGNIN_FORGOT";

        private readonly string _clientId;
        private readonly string _authority;

        internal PublicClientApplication(string clientId, string authority)
        {
            _clientId = clientId;
            _authority = authority;
        }

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return Run(() => AccountStore.Load()
                .Select(stored => (IAccount)new Account(stored, _authority))
                .ToList()
                .AsEnumerable());
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            return new AcquireTokenSilentParameterBuilder(this, scopes, account);
        }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
        {
            return new AcquireTokenInteractiveParameterBuilder(this, scopes);
        }

        // Forgets the account; one that is not stored (or null) leaves nothing to forget.
        public Task RemoveAsync(IAccount account)
        {
            return Run(() =>
            {
                if (account != null)
                {
                    AccountStore.Remove(account.Username);
                }
                return true;
            });
        }

        // The sign-in page: a request without its own authority goes through the app's authority.
        internal AuthenticationResult SignInInteractive(IEnumerable<string> scopes, string requestAuthority)
        {
            var authority = requestAuthority ?? _authority;
            var ownAuthority = string.Equals(authority, _authority, StringComparison.OrdinalIgnoreCase);
            if (ownAuthority && System.Environment.GetEnvironmentVariable(ForgotVariable) == "1")
            {
                throw new MsalServiceException("access_denied", "AADB2C90118: The user has forgotten their password.");
            }

            var email = System.Environment.GetEnvironmentVariable(SignInVariable)?.Trim();
            if (string.IsNullOrEmpty(email))
            {
                throw new MsalClientException("authentication_canceled", "User canceled authentication");
            }

            var name = System.Environment.GetEnvironmentVariable(NameVariable)?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                name = email.Split('@')[0];
            }

            var stored = AccountStore.Save(email, name);
            return TokenIssuer.Issue(_clientId, authority, scopes, stored);
        }

        internal AuthenticationResult SignInSilent(IEnumerable<string> scopes, IAccount account)
        {
            if (account == null)
            {
                throw new MsalUiRequiredException("user_null", "No account was given for a silent sign-in; sign in interactively.");
            }

            var stored = AccountStore.Find(account.Username);
            if (stored == null)
            {
                throw new MsalUiRequiredException("no_account", "The account is not stored on this device; sign in interactively.");
            }
            return TokenIssuer.Issue(_clientId, _authority, scopes, stored);
        }

        // Does the work at once and hands back a finished task, faulted when the work throws,
        // so callers see errors where they await, as with a real sign-in.
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }
    }
}
