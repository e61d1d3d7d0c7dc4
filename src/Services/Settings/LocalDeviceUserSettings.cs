/*
 * Stores the user's API token and its expiry on the device, each as a SecureSetting under its own
 * key with a null default.
 */
using TelteRex.Platform;
using TelteRex.Services.Settings;
using Xamarin.Essentials;

namespace TelteRex.Services.Settings
{
    public partial interface IUserSettings
    {
    }

    public class LocalDeviceUserSettings : IUserSettings
    {
        private const string IdApiToken = "api_token";
        private const string IdTokenExpires = "token_expires";

        public ISecureSetting ApiToken { get; } = new SecureSetting(IdApiToken, null);
        public ISecureSetting TokenExpires { get; } = new SecureSetting(IdTokenExpires, null);
        public LocalDeviceUserSettings()
        {
            Initialize();
        }

        public void Initialize()
        {
        }

    }
}
