using System;
using System.IO;
using PhoneStandIn;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// The app as the phone starts it: the phone stand-in does the platform head's part (AppContext,
    /// the device services), then new App() and SendStart.
    /// </summary>
    [Collection("Trip server")]
    public class AppStartTests
    {
        public AppStartTests(TripServerFixture server)
        {
        }

        [Fact]
        public void AppStartsOnTheLoginPage()
        {
            // A device with no account stored, so no silent sign-in takes the app past the login page.
            var data = System.Environment.GetEnvironmentVariable("TELTEREX_DATA");
            System.Environment.SetEnvironmentVariable("TELTEREX_DATA", Path.Combine(Path.GetTempPath(), "telterex-tests-" + Guid.NewGuid()));
            try
            {
                using (var phone = Phone.Start())
                {
                    var screen = phone.Screen;

                    Assert.Contains("(//LoginPage)", screen);
                    Assert.Contains("] Login", screen);
                    Assert.Empty(phone.Crashes);
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TELTEREX_DATA", data);
            }
        }
    }
}
