/*
 * Builds an MSAL public client and returns authentication results from interactive, silent or
 * forgotten-password sign-in.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace TelteRex.Services
{
    public interface IB2CAuthClient
    {
        IPublicClientApplication BuildAuthClient();
        Task<AuthenticationResult> InteractiveLogin();
        Task<AuthenticationResult> SilentLogin();
        Task<AuthenticationResult> OnForgotPassword();
    }
}
