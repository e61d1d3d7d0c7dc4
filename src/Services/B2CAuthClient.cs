using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Microsoft.Identity.Client;

namespace TelteRex.Services
{
    /// <summary>
    /// All calls to azure AD B2C are contained here.
    /// target for stubbing out authentication tests
    /// MSAL (microsoft authentication library) is used to interact with B2C.
    /// </summary>
    public class B2CAuthClient : IB2CAuthClient
    {       
        // Attempt to silently log the user in.
        public async Task<AuthenticationResult> SilentLogin()
        {
            // Without a cached account there is nothing to refresh silently, so null tells the
            // caller to log in interactively.
            var accounts = await App.AuthenticationClient.GetAccountsAsync();
            if (accounts.Count() < 1)
            {
                return null;
            }
            // Uses the first cached account only. MSAL throws MsalUiRequiredException when the
            // token cannot be refreshed without the user.
            return await App.AuthenticationClient
                .AcquireTokenSilent(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes, accounts.FirstOrDefault())
                .ExecuteAsync();
        }

        // Do an interactive login - for indexpage log in button - launches logging webview where users can sign in (or call login from elsewhere if not authenticated)
        public Task<AuthenticationResult> InteractiveLogin()
        {   
            // ForceLogin always shows credentials, even if the browser session is still signed in.
            return App.AuthenticationClient
                .AcquireTokenInteractive(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes).WithPrompt(Prompt.ForceLogin)
                .WithParentActivityOrWindow(App.UIParent).ExecuteAsync();
        }

        public IPublicClientApplication BuildAuthClient()
        {
            // iOS redirect URI follows MSAL's msal{clientId}://auth scheme and must match the app
            // registration and URL types.
            var redirectUriOnIos = @"msal" + Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.ClientId + "://auth";

            return PublicClientApplicationBuilder.Create(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.ClientId)
                .WithIosKeychainSecurityGroup(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.IosKeychainSecurityGroup)
                .WithB2CAuthority(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthoritySignin)
                .WithRedirectUri(redirectUriOnIos)
                .Build();
        }

        /// <summary>
        /// Sends the user to the separate password-reset B2C policy with a new interactive sign-in.
        /// </summary>
        public async Task<AuthenticationResult> OnForgotPassword()
        {
            try
            {
                return await App.AuthenticationClient.AcquireTokenInteractive(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes)
                    .WithPrompt(Prompt.SelectAccount)
                    .WithParentActivityOrWindow(App.UIParent)
                    .WithB2CAuthority(Models.Environment.EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthorityPasswordReset)
                    .ExecuteAsync();
            }
            catch (MsalException ex)
            {
                if(ex.Message != null)
                {
                    // AADB2C90091 is the B2C code for a user cancelling the flow; it is rethrown
                    // while other MSAL errors return null.
                    if(ex.Message.Contains("AADB2C90091"))
                    {
                        throw ex;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
