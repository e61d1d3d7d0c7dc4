// Sign-in stand-in for MSAL / Azure AD B2C: the prompt an interactive sign-in asks for. The
// stand-in sign-in page is the same for both.
namespace Microsoft.Identity.Client
{
    public struct Prompt
    {
        public static readonly Prompt ForceLogin = new Prompt("login");
        public static readonly Prompt SelectAccount = new Prompt("select_account");

        private Prompt(string value)
        {
            Value = value;
        }

        internal string Value { get; }
    }
}
