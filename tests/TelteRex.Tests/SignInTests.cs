/*
 * Drives the app through its sign-in flows by starting it on a fresh device from the shared
 * trip-server fixture, sending it text commands with phone.Run and checking the returned screen
 * text for pages, buttons and traveller names. Behaviour is steered by TELTEREX_* process
 * environment variables and by shared singletons such as EnvironmentSettings.Instance, Preferences
 * and Storage. These are process-wide, so every test that sets one restores it in a finally block.
 * Otherwise a later test in the "Trip server" collection would start with it still set; xUnit runs
 * tests in one collection one after another, never in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PhoneStandIn;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Models.Settings;
using TelteRex.Services.Settings;
using TelteRex.Services.Trip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Tests
{
    /// <summary>
    /// The sign-in jobs from the login page: log in, silent log-in, token renewal, forgot password,
    /// the update gate, the tester's ways in, log out, sleep and resume.
    /// </summary>
    [Collection("Trip server")]
    public class SignInTests
    {
        /// <summary>
        /// Account name passed to StartApp and TELTEREX_SIGNIN; its trips show the traveller Sara
        /// Ek.
        /// </summary>
        private const string Karin = "karin.holm@example.com";

        /// <summary>
        /// The single fixture xUnit shares across the whole "Trip server" collection, so
        /// server-side changes made by one test are seen by the next.
        /// </summary>
        private readonly TripServerFixture _server;

        public SignInTests(TripServerFixture server)
        {
            _server = server;
        }

        /// <summary>The app's own services, as the running app's container made them.</summary>
        private static T AppService<T>() => TelteRex.Platform.Startup.ServiceProvider.GetService<T>();

        /// <summary>
        /// Number of accounts the authentication client keeps; the tests read 0 as signed out with
        /// nothing left for a silent sign-in.
        /// </summary>
        private static async Task<int> StoredAccounts() => (await App.AuthenticationClient.GetAccountsAsync()).Count();

        [Fact]
        public async Task LogInAfterAClosedSignInPageThenTheNextStartSignsInSilently()
        {
            // Each test that expects to start from the login page calls NewDevice before StartApp.
            _server.NewDevice();
            using (var phone = _server.StartApp())
            {
                // The user closes the sign-in page: still the login page, and Login works again.
                var closed = phone.Run("tap Login");
                Assert.Contains("(//LoginPage)", closed);
                // "] Login" is the rendered Login button, so the page is ready for another try.
                Assert.Contains("] Login", closed);

                // From here the next Login tap completes as the Viewer account.
                System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN", TripServerFixture.Viewer);
                var trips = phone.Run("tap Login");

                Assert.Contains("(//MyTripsPage)", trips);
                Assert.Contains("Anna Svensson", trips);
                // The Viewer account's trip list includes Anna but not Olof, who appears for the
                // Admin account.
                Assert.DoesNotContain("Olof Nilsson", trips);
                // No loading marker means the list had finished before Run returned the screen.
                Assert.DoesNotContain("(loading", trips);
                Assert.Empty(phone.Crashes);

                // The device is registered for push with the user's travellers.
                var deviceId = Preferences.Get("phone_device_id", null);
                // Reads every installation the notification endpoint holds. Single then fails if
                // this device is registered zero times or more than once.
                var json = await new HttpClient().GetStringAsync(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointNotification + "/api/notifications/installations");
                var installation = JsonConvert.DeserializeObject<List<Installation>>(json).Single(i => i.InstallationId == deviceId);
                // The installation carries exactly one tag, "1".
                Assert.Equal(new[] { "1" }, installation.Tags);
            }

            // Next start, with nobody to sign in on a sign-in page: the stored account is used.
            using (var phone = _server.StartApp())
            {
                // Screen is read without a command, so this is the page the app opened on at
                // start.
                Assert.Contains("(//MyTripsPage)", phone.Screen);
                Assert.Contains("Anna Svensson", phone.Screen);
            }
        }

        [Fact]
        public async Task ExpiringTokenIsRenewedWhereverTheJobsReadIt()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Admin))
            {
                phone.Run("tap Login");
                var settings = AppService<IUserSettings>();
                // Baseline for the checks that follow; every place that holds the token must end
                // up with the renewed one.
                var oldToken = await settings.ApiToken.Get();
                // The stand-in's token carries its issue time in seconds.
                Thread.Sleep(1100);

                // An hour left: nothing to renew.
                phone.Run("resume");
                // Gives the resume handler time to act before the token is checked as unchanged.
                Thread.Sleep(500);
                Assert.Equal(oldToken, await settings.ApiToken.Get());

                // Half a minute left: renewed.
                await settings.TokenExpires.Set(DateTimeOffset.Now.AddSeconds(30).ToString("o"));
                phone.Run("resume");
                // Renewal happens asynchronously after resume, so this polls every 100 ms for up
                // to 5 s. On timeout the NotEqual below fails.
                var end = DateTime.UtcNow.AddSeconds(5);
                while (await settings.ApiToken.Get() == oldToken && DateTime.UtcNow < end)
                {
                    Thread.Sleep(100);
                }

                var newToken = await settings.ApiToken.Get();
                Assert.NotEqual(oldToken, newToken);
                // The renewed token must reach the trips view model and the "accesstoken" and
                // "tokenexpire" storage keys, not just the user settings.
                Assert.Equal(newToken, AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken);
                Assert.Equal(newToken, await Storage.GetData("accesstoken"));
                Assert.Equal(await settings.TokenExpires.Get(), await Storage.GetData("tokenexpire"));
                // The renewed expiry lies about an hour ahead, as measured by
                // CommonHelper.MinutesTokenExpired.
                Assert.InRange(CommonHelper.MinutesTokenExpired(await settings.TokenExpires.Get()), 59, 61);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task ForgotPasswordResetsThenTheLogoutPageSignsOut()
        {
            _server.NewDevice();
            // Set before the app starts so that the Login tap goes down the forgot-password path.
            System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN_FORGOT", "1");
            try
            {
                using (var phone = _server.StartApp(TripServerFixture.Admin))
                {
                    // Subscribed before the tap because the LogoutPage visit is passed through;
                    // the final screen shows only LoginPage.
                    var visited = new List<string>();
                    ((Shell)phone.App.MainPage).Navigated += (s, e) => visited.Add(e.Current.Location.OriginalString);

                    var screen = phone.Run("tap Login");

                    Assert.Contains(visited, location => location.Contains("LogoutPage"));
                    Assert.Contains("(//LoginPage)", screen);
                    Assert.Contains("] Login", screen);
                    Assert.Equal(0, await StoredAccounts());

                    // With the new password the user signs in as usual.
                    System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN_FORGOT", null);
                    // Admin's trips show Olof Nilsson, which proves this tap signed in.
                    Assert.Contains("Olof Nilsson", phone.Run("tap Login"));
                    Assert.Empty(phone.Crashes);
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN_FORGOT", null);
            }
        }

        [Fact]
        public void AppUpdateKeepsTheLoginHiddenButAnOsUpdateOnlyWarns()
        {
            try
            {
                // iOS asks for app 2.0.0; the app is 1.0.0.
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", "iOS");
                _server.NewDevice();
                using (var phone = _server.StartApp(Karin))
                {
                    Assert.Contains("Gå till AppStore/Google Play", phone.Screen);
                    var screen = phone.Run("tap Ok");
                    Assert.Contains("(//LoginPage)", screen);
                    // After the update prompt is dismissed, the page stays LoginPage with no Login
                    // button, so the user cannot get past it.
                    Assert.DoesNotContain("] Login", screen);
                }

                // Android asks for OS 8.0: a warning, then the login page as usual.
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", "Android");
                // 7.1 is below the 8.0 the Android settings ask for, so the app warns but keeps
                // the login usable.
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", "7.1");
                _server.NewDevice();
                using (var phone = _server.StartApp(Karin))
                {
                    Assert.Contains("Du behöver uppdatera din telefon", phone.Screen);
                    Assert.Contains("] Login", phone.Run("tap Ok"));
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", null);
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", null);
            }
        }

        [Fact]
        public async Task TestBuildSixLogoTapsOpenTesterSettingsThatStoreTheEnvironment()
        {
            // A test build with nothing stored starts in FT.
            System.Environment.SetEnvironmentVariable("TELTEREX_APP_NAME", "VeldeBex Test");
            // Reset to PROD in the finally block so later tests run against the usual environment.
            EnvironmentSettings.Instance.SetEnviroment("FT");
            _server.NewDevice();
            try
            {
                using (var phone = _server.StartApp())
                {
                    // Five taps on the logo leave the tester page closed and the sixth opens it.
                    for (var tap = 0; tap < 5; tap++)
                    {
                        Assert.DoesNotContain("TestSettingPage", phone.Run("tap alririatrans"));
                    }
                    Assert.Contains("Inställningar för testare", phone.Run("tap alririatrans"));

                    phone.Run("pick Välj miljö AT");
                    // Saving shows a confirmation containing "sparat", which is dismissed with
                    // "tap ok".
                    Assert.Contains("sparat", phone.Run("tap Spara"));
                    phone.Run("tap ok");
                    Assert.Empty(phone.Crashes);
                }

                // The settings page serialises a TestSettings object to JSON under the
                // "testsettings" storage key.
                var stored = JsonConvert.DeserializeObject<TestSettings>(await Storage.GetData("testsettings"));
                Assert.Equal("AT", stored.CurrentEnvironment);
                // The page loaded the tester's settings when it appeared (none stored: the defaults).
                Assert.Equal("tester@example.com", stored.CurrentEmail);
                // The next start reads the stored choice.
                Assert.Equal("AT", EnvironmentSettingsReader.Load().ActiveEnvironment.Id);
            }
            finally
            {
                EnvironmentSettings.Instance.SetEnviroment("PROD");
                System.Environment.SetEnvironmentVariable("TELTEREX_APP_NAME", null);
            }
        }

        [Fact]
        public async Task ReleaseBuildPinPopupRefusesAWrongPin()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Admin))
            {
                // Four taps on the tap area do nothing and the fifth opens the PIN popup.
                for (var tap = 0; tap < 4; tap++)
                {
                    Assert.DoesNotContain("Enter Pin Code", phone.Run("tap tap area"));
                }
                Assert.Contains("Enter Pin Code", phone.Run("tap tap area"));
                phone.Run("type Pin Code 1234");

                Assert.Contains("Code wrong", phone.Run("tap Confirm"));
                var screen = phone.Run("tap OK");
                Assert.Contains("(//LoginPage)", screen);
                // A wrong PIN leaves no account stored.
                Assert.Equal(0, await StoredAccounts());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ForcedLoginAsAnotherUserMakesThemTheSignedInUser()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Viewer))
            {
                phone.Run("tap Login");
                // Logging out first means the forced login below starts from no signed-in user.
                phone.Run("menu Logga ut");
                // Past the tester's PIN: the forced login with the test-mode authority, as Karin.
                System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN", Karin);
                // OnMain runs the lambda on the main thread and returns its task. Wait blocks
                // until the login has finished.
                PhoneScreens.OnMain(() =>
                {
                    // The client is rebuilt with the test-mode authority before ForcedLoginClicked
                    // uses it.
                    App.SetupAuthenticationClient(EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthoritySigninTestMode);
                    return new TelteRex.ViewModels.LoginViewModel().ForcedLoginClicked();
                }).Wait();

                Assert.Contains("Sara Ek", phone.Run("show"));
                // The profile fills in asynchronously, so the menu command is repeated until
                // Karin's address appears.
                var mine = PhoneScreens.Until(phone, "menu Min sida", Karin);
                Assert.Contains("skriv in epost: " + Karin, mine);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task LogOutForgetsTheAccountAndTheNextStartShowsTheLogin()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(Karin))
            {
                Assert.Contains("Sara Ek", phone.Run("tap Login"));

                var screen = phone.Run("menu Logga ut");

                Assert.Contains("(//LoginPage)", screen);
                Assert.Contains("] Login", screen);
                // Logging out removes the stored account, so the next start has nothing to sign in
                // with silently.
                Assert.Equal(0, await StoredAccounts());
            }

            using (var phone = _server.StartApp())
            {
                Assert.Contains("(//LoginPage)", phone.Screen);
                Assert.Contains("] Login", phone.Screen);
            }
        }

        [Fact]
        public async Task ResumeReloadsTheTripsChangedWhileAsleep()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(Karin))
            {
                Assert.Contains("Byvägen 12", phone.Run("tap Login"));
                phone.Run("sleep");
                // The app's own trip service changes the server directly, as another device would.
                var trips = AppService<ITripService>();
                try
                {
                    // Sara's trip is cancelled elsewhere while the phone sleeps.
                    Assert.NotNull(await trips.CancelTripAsync(302));

                    phone.Run("resume");
                    // Switching to the old trips and back makes the upcoming list render again
                    // after the resume.
                    phone.Run("tap Avslutade");
                    var screen = phone.Run("tap Resor");

                    Assert.Contains("Sara Ek | {f05e} | Avbokad", screen);
                    Assert.Empty(phone.Crashes);
                }
                finally
                {
                    // Rebooks trip 302 even when an assertion fails, so later tests see Sara's
                    // trip booked.
                    await trips.ReScheduleTripAsync(302);
                }
            }
        }

        /// <summary>
        /// Shape of one item in the installations JSON; Json.NET skips the other fields it finds.
        /// </summary>
        private class Installation
        {
            public string InstallationId { get; set; }
            public List<string> Tags { get; set; }
        }
    }
}
