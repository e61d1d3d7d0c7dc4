using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using PhoneStandIn;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Services.Administration;
using TelteRex.Services.Settings;
using TelteRex.Services.Traveler;
using TelteRex.Services.Trip;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// The trip server stand-in started in-process on a free loopback port, the active environment
    /// pointed at it, and the app's services as its DI container makes them.
    /// </summary>
    public sealed class TripServerFixture : IDisposable
    {
        /// <summary>Administers traveller 1 (Anna) and sees traveller 2 (Olof).</summary>
        public const string Admin = "maria.lind@example.com";
        /// <summary>Only sees traveller 1.</summary>
        public const string Viewer = "erik.berg@example.com";

        private readonly WebApplication _server;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "telterex-tests-" + Guid.NewGuid());

        public TripServerFixture()
        {
            _server = TripServer.Program.Start("http://127.0.0.1:0");
            var url = _server.Urls.First();
            foreach (var environment in EnvironmentSettings.Instance.Environments)
            {
                environment.ApiEndPointAuthorization = url + "/api/v1/";
                environment.ApiEndPointNotification = url;
            }

            // The services as the app's own container makes them.
            var services = TelteRex.Platform.Startup.Init();
            UserSettings = services.GetService<IUserSettings>();
            TravelerService = services.GetService<ITravelerService>();
            TripService = services.GetService<ITripService>();
            AdministrationService = services.GetService<IAdministrationService>();
        }

        public IUserSettings UserSettings { get; }
        public ITravelerService TravelerService { get; }
        public ITripService TripService { get; }
        public IAdministrationService AdministrationService { get; }

        /// <summary>
        /// Signs in through the sign-in stand-in as App and LoginViewModel do, and stores the token
        /// where the services read it.
        /// </summary>
        public async Task<string> SignInAsync(string email)
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_DATA", _dataFolder);
            System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN", email);
            try
            {
                var msal = EnvironmentSettings.Instance.ActiveEnvironment.Msal;
                var client = PublicClientApplicationBuilder.Create(msal.ClientId)
                    .WithIosKeychainSecurityGroup(msal.IosKeychainSecurityGroup)
                    .WithB2CAuthority(msal.AuthoritySignin)
                    .WithRedirectUri($"msal{msal.ClientId}://auth")
                    .Build();
                var result = await client.AcquireTokenInteractive(msal.Scopes).WithPrompt(Prompt.ForceLogin).ExecuteAsync();
                await UserSettings.ApiToken.Set(result.AccessToken);
                await UserSettings.TokenExpires.Set(CommonHelper.GetExpireDate(result));
                return result.AccessToken;
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN", null);
            }
        }

        /// <summary>
        /// A new phone: empty device storage, so no account is stored yet.
        /// </summary>
        public void NewDevice()
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_DATA", Path.Combine(Path.GetTempPath(), "telterex-tests-" + Guid.NewGuid()));
        }

        /// <summary>
        /// Starts the app on the current device as the phone stand-in does; its sign-in page signs
        /// in signIn (null: the user closes the page).
        /// </summary>
        public Phone StartApp(string signIn = null)
        {
            System.Environment.SetEnvironmentVariable("TELTEREX_SIGNIN", signIn);
            return Phone.Start();
        }

        /// <summary>
        /// A new phone whose user has tapped Login and landed on the upcoming trips.
        /// </summary>
        public Phone LogIn(string email)
        {
            NewDevice();
            var phone = StartApp(email);
            var screen = phone.Run("tap Login");
            Assert.True(screen.Contains("(//MyTripsPage)"), screen);
            return phone;
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            if (Directory.Exists(_dataFolder))
            {
                Directory.Delete(_dataFolder, true);
            }
        }
    }

    [CollectionDefinition("Trip server")]
    public class TripServerCollection : ICollectionFixture<TripServerFixture>
    {
    }
}
