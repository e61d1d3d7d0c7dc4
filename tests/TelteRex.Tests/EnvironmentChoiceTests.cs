/*
 * Checks how EnvironmentSettingsReader.Load picks the active environment from TELTEREX_APP_NAME
 * and a "testsettings" entry in Storage. The release name gets PROD, and the test name gets the
 * stored choice or FT. Parallel runs are turned off for the whole assembly because tests here set
 * process-wide environment variables.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TelteRex.Helpers;
using TelteRex.Services.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteRex.Tests
{
    /// <summary>
    /// The environment the app talks to, chosen at start from the app's name and the tester's
    /// stored choice.
    /// </summary>
    public class EnvironmentChoiceTests : IDisposable
    {
        public EnvironmentChoiceTests()
        {
            // xUnit builds a new instance for each test, so each test gets a fresh, uniquely named
            // data folder with nothing stored in it.
            System.Environment.SetEnvironmentVariable("TELTEREX_DATA", Path.Combine(Path.GetTempPath(), "telterex-tests-" + Guid.NewGuid()));
        }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_APP_NAME", null);
        }

        [Fact]
        public async Task ReleaseBuildAlwaysGetsProduction()
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_APP_NAME", "VeldeBex");
            // The stored AT choice must lose to the release name.
            await Storage.StoreData("testsettings", "{\"CurrentEnvironment\":\"AT\"}");

            Assert.Equal("PROD", EnvironmentSettingsReader.Load().ActiveEnvironment.Id);
        }

        [Fact]
        public async Task TestBuildGetsStoredEnvironmentElseFT()
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_APP_NAME", "VeldeBex Test");
            // Nothing is stored yet, so the fallback FT is chosen.
            Assert.Equal("FT", EnvironmentSettingsReader.Load().ActiveEnvironment.Id);

            await Storage.StoreData("testsettings", "{\"CurrentEnvironment\":\"AT\"}");
            var settings = EnvironmentSettingsReader.Load();

            Assert.Equal("AT", settings.ActiveEnvironment.Id);
            // Besides the id, the chosen environment's authorization endpoint is expected to end
            // in a slash.
            Assert.EndsWith("/", settings.ActiveEnvironment.ApiEndPointAuthorization);
        }
    }
}
