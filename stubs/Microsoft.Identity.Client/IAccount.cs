// Sign-in stand-in for MSAL / Azure AD B2C: a signed-in account as the app sees it.
namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }

        // The host of the authority, for example "example.b2clogin.com".
        string Environment { get; }

        AccountId HomeAccountId { get; }
    }
}
