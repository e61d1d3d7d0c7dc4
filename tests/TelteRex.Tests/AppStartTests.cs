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
        private readonly TripServerFixture _server;

        public AppStartTests(TripServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AppStartsOnTheLoginPage()
        {
            // A device with no account stored, so no silent sign-in takes the app past the login page.
            _server.NewDevice();
            using (var phone = _server.StartApp())
            {
                var screen = phone.Screen;

                Assert.Contains("(//LoginPage)", screen);
                Assert.Contains("] Login", screen);
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
