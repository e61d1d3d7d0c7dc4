using TelteRex.Models;
using TelteRex.Models.Environment;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelteRex.Services.Remote
{
    /// <summary>
    /// The minimum app and OS versions that the back end asks of each platform. They are fetched
    /// before sign-in, so the request carries no token.
    /// </summary>
    public static class RemoteAppsettingsService
    {
        private const string AppSettingsEndPoint = "appsettings";

        /// <summary>
        /// Until a fetch succeeds, every minimum is "0.0.0" and no update is needed.
        /// </summary>
        private static AppConfig _appConfig = new AppConfig();

        /// <summary>
        /// A failed answer keeps what was loaded before; an exception carries the answer's body
        /// in HelpLink, as RequestProvider leaves it.
        /// </summary>
        public static async Task GetRemoteAppsettings()
        {
            var uri = EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization + AppSettingsEndPoint;
            var appConfig = await RequestProvider.RequestProvider.Instance.GetAsync<AppConfig>(uri);
            if (appConfig != null)
            {
                _appConfig = appConfig;
            }
        }

        public static bool NeedAppUpdate()
        {
            var meta = PlatformMeta();
            return meta != null && IsBelow(AppInfo.Version, meta.MinReqAppVersion);
        }

        public static bool NeedOsUpdate()
        {
            var meta = PlatformMeta();
            return meta != null && IsBelow(DeviceInfo.Version, meta.MinReqOsVersion);
        }

        private static AppConfig.AppMeta PlatformMeta()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return _appConfig.Android;
            }
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return _appConfig.Ios;
            }
            return null;
        }

        /// <summary>
        /// Missing parts count as 0, so "13.0" is not below "13.0.0".
        /// </summary>
        private static bool IsBelow(Version version, string minimum)
        {
            return Full(version) < Full(Version.Parse(minimum));
        }

        private static Version Full(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
