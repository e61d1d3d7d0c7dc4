using System.Threading.Tasks;
using TelteRex.Services.Remote;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// The app and OS update checks against the minimum versions the server asks of each platform.
    /// </summary>
    [Collection("Trip server")]
    public class AppUpdateTests
    {
        /// <summary>
        /// Takes the fixture only so that the server runs and the environment points at it.
        /// </summary>
        public AppUpdateTests(TripServerFixture app)
        {
        }

        [Fact]
        public async Task UpdateNeededOnlyBelowThePlatformsMinimum()
        {
            try
            {
                await RemoteAppsettingsService.GetRemoteAppsettings();

                // The app is 1.0.0: Android asks 1.0.0 (OS 8.0), iOS 2.0.0 (OS 15.0).
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", "Android");
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", "8");
                Assert.False(RemoteAppsettingsService.NeedAppUpdate());
                Assert.False(RemoteAppsettingsService.NeedOsUpdate());

                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", "iOS");
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", "14.8");
                Assert.True(RemoteAppsettingsService.NeedAppUpdate());
                Assert.True(RemoteAppsettingsService.NeedOsUpdate());
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", null);
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", null);
            }
        }
    }
}
