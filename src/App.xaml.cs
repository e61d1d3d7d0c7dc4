/*
 * Application entry point that builds the app's shared state and wires authentication, analytics
 * and background work to the app lifecycle. The constructor creates the global view models in
 * AppContext, then reads the settings view model from it, then builds the MSAL client; the
 * lifecycle handlers later depend on both. OnStart, OnSleep and OnResume start, stop and restart
 * the settings view model's background timer on thread-pool tasks. The static token, sign-out and
 * error helpers all work through the single AuthenticationClient built by
 * SetupAuthenticationClient.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelteRex.Services;
using TelteRex.Views;
using TelteRex.Models;
using Microsoft.Identity.Client;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TelteRex.Analytic;
using TelteRex.ViewModels;
using TelteRex.Platform;
using TelteRex.Views.Popups;
using TelteRex.Helpers;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using TelteRex.Models.Environment;
using TelteRex.Data;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public const string NotificationReceivedKey = "NotificationReceived";
        public const string GenericNotificationReceivedKey = "GenericNotificationReceived";
        public const string SilentNotificationReceivedKey = "SilentNotificationReceived";
        public const string DeviceInstallationConfigurationKey = "DeviceInstallationConfigurationKey";

        public const string MobileServiceUrl = "http://pushbackend.example";

        

        /// <summary>
        /// Copied from AppContext in the constructor, so it is the same instance the rest of the
        /// app reaches through AppContext.Instance.settingsViewModel.
        /// </summary>
        private SettingsViewModel _settingsViewModel;



        /// <summary>
        ///  The Dependency Injection ServiceProvider 
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        public static string carId { get; set; }

        public static IPublicClientApplication AuthenticationClient { get; private set; }


        /// <summary>
        /// Used for Android to set the active activity context.
        /// </summary>
        public static object UIParent { get; set; } = null;

        public static App MainApplication { get; private set; }

        public App()
        {
            InitializeComponent();

            TelteRex.Platform.Startup.Init();

            // These instances are created and discarded at once; only whatever their constructors
            // do has any lasting effect.
            _ = new LoginPage();
            _ = new LogoutPage();
            _ = new MyTripsPage();
            _ = new MyOldTripsPage();
            _ = new TestSettingPage();
            _ = new MapPage();

            _ = new SettingsViewModel();
            _ = new AdminTravelersViewModel();

            _ = new TelteRex.Views.Administration.AdminAddUserPage();
            _ = new TelteRex.Views.Administration.AdminControlUserPage();
            _ = new TelteRex.Views.Administration.AdminEditUserPage();
            _ = new TelteRex.Views.Administration.AdminRemoveUserPage();
            _ = new TelteRex.Views.Administration.AdminSettingsUserPage();
            _ = new TelteRex.Views.Administration.AdminSetUserPage();
            _ = new TelteRex.Views.Administration.AdminTravelerEmailPage();
            _ = new TelteRex.Views.Administration.AdminTravelerPage();
            _ = new TelteRex.Views.Administration.AdminTravelerUsersPage();

            _ = new RgFilterPage();
            _ = new RgConfirmation("", "", "", "", "", true, true);
            _ = new RgSuccess("", "", "", "");
            _ = new RGTester("", "", "", "", "", true, true);
            _ = new TripNotification("", "", "");

            //Init signal R, getting tokens is dependent on this
            InitiateViewModels();


            // Must follow InitiateViewModels; before that call AppContext holds no settings view
            // model to copy here.
            _settingsViewModel = AppContext.Instance.settingsViewModel;


            // The boolean result is ignored here, so if the build fails AuthenticationClient stays
            // unset and the static token and sign-out helpers will throw on first use.
            SetupAuthenticationClient();


            DependencyService.Register<MockDataStore>();
            // Set before MainPage so code running during shell creation can already reach this
            // instance.
            MainApplication = this;
            MainPage = new AppShell();
        }

        /// <summary>
        /// Rebuilds the static MSAL client from the active environment; a non-null
        /// authoritySigninOverride replaces the configured B2C sign-in authority. Returns false and
        /// logs to App Center instead of throwing on any failure.
        /// </summary>
        public static bool SetupAuthenticationClient(string authoritySigninOverride = null)
        {

            try
            {


                string scheme = $"msal{EnvironmentSettings.Instance.ActiveEnvironment.Msal.ClientId}://auth";

                AuthenticationClient = PublicClientApplicationBuilder.Create(EnvironmentSettings.Instance.ActiveEnvironment.Msal.ClientId)
                    .WithIosKeychainSecurityGroup(EnvironmentSettings.Instance.ActiveEnvironment.Msal.IosKeychainSecurityGroup)
                    .WithB2CAuthority(authoritySigninOverride ?? EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthoritySignin)
                    .WithRedirectUri(scheme)
                    .Build();

                return true;
            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                // The key is the declaring type plus method name, here
                // App:SetupAuthenticationClient, and the value is the full exception text.
                var properties = new Dictionary<string, string> {
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                };
                AppCenterAnalyze.AnalyzeError(ex, properties);
                return false;
            }
            
        }

        /// <summary>
        /// Starts App Center with the same per-platform keys as OnStart, so it can be called again
        /// after the active environment changes.
        /// </summary>
        public static void ResetAppCenterKeys()
        {
            try
            {
                AppCenter.Start("android=" + EnvironmentSettings.Instance.ActiveEnvironment.Appcenter.KeyAndroid + ";" +
                  "uwp=" + "{Your UWP App secret here}" + ";" +
                  "ios=" + EnvironmentSettings.Instance.ActiveEnvironment.Appcenter.KeyIos + ";",
               typeof(Analytics), typeof(Crashes));
            }
            catch (Exception)
            {
                //We cant send an error if app center isnt properly configured...
                return;
            }
            
        }

        /// <summary>
        /// The settings view model is created last, after the trips, SignalR, notification, admin
        /// and test-settings view models.
        /// </summary>
        private void InitiateViewModels()
        {
            AppContext.Instance.MyGlobalTripsViewModel = new MyTripsViewModel();
            

            AppContext.Instance.signalRViewModel = new SignalRViewModel();



            AppContext.Instance.notificationViewModel = new NotificationViewModel();

            AppContext.Instance.adminTravelersViewModel = new AdminTravelersViewModel();
            
            AppContext.Instance.TestSettingsGlobalViewModel = new TestSettingsViewModel();



            AppContext.Instance.settingsViewModel = new SettingsViewModel();
        }

        /// <summary>
        /// None of the work below is awaited; the method returns as soon as the two tasks are
        /// queued, and their exceptions are not observed here.
        /// </summary>
        protected override async void OnStart()
        {

            AppCenter.Start("android=" + EnvironmentSettings.Instance.ActiveEnvironment.Appcenter.KeyAndroid + ";" +
                  "uwp=" + "{Your UWP App secret here}" + ";" +
                  "ios=" + EnvironmentSettings.Instance.ActiveEnvironment.Appcenter.KeyIos + ";",
               typeof(Analytics), typeof(Crashes));


            
            // Runs on a thread-pool thread, so anything SetNavigationListeners does must not
            // require the UI thread.
            Task.Run(() =>
            {
                _settingsViewModel.SetNavigationListeners();
            });




            Task.Run(async () =>
            {
                await _settingsViewModel.StartBackgroundTimer();
            });
        }

        /// <summary>
        /// Tries to refresh the access token silently from the MSAL cache. Returns false when no
        /// account is cached or when any exception occurs, including the one MSAL throws when
        /// interactive sign-in is needed.
        /// </summary>
        public static async Task<bool> GetNewAccessToken()
        {
            try
            {
                var accounts = await AuthenticationClient.GetAccountsAsync();

                // Only the first cached account is used even if several exist.
                if (accounts.Count() >= 1)
                {
                    // let's see if we have a user in our belly already
                    var authResult = await AuthenticationClient.AcquireTokenSilent(EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes,
                        accounts.FirstOrDefault()).ExecuteAsync();
                    if (authResult != null)
                    {

                        // The new token is written both to TempStorage and to the global trips
                        // view model so both hold the same value.
                        await TempStorage.StoreAccessToken(authResult.AccessToken);

                        AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken = authResult.AccessToken;

                        var expireDate = CommonHelper.GetExpireDate(authResult);

                        // The expiry is saved under the tokenexpire key only when CommonHelper
                        // could derive one.
                        if (expireDate != null)
                        {
                            await Storage.StoreData("tokenexpire", expireDate);
                        }


                    }
                    // True is returned once an account exists and no exception occurred, whether
                    // or not a result came back.
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }




        protected override async void OnSleep()
        {
            // Queued and not awaited, so the app may be suspended before the timer has actually
            // stopped.
            Task.Run(async () =>
            {
                await _settingsViewModel.StopBackgroundTimer();
            });

            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            try
            {
                // Both trip lists are marked not initialized on every resume.
                AppContext.Instance.MyGlobalTripsViewModel.IsInitialized = false;
                AppContext.Instance.MyGlobalTripsViewModel.IsOldInitialized = false;

                // The timer restart and token check run as two independent tasks with no ordering
                // between them.
                Task.Run(async () =>
                {
                    await _settingsViewModel.StartBackgroundTimer();
                });

                Task.Run(async () =>
                {
                    await _settingsViewModel.CheckAccessToken();
                });
            }
            catch (Exception) { }
            // Handle when your app resumes
        }




        public async Task SignOutAsync()
        {

            // This first lookup is outside the try, so its exception reaches the caller instead of
            // being logged.
            IEnumerable<IAccount> accounts = await AuthenticationClient.GetAccountsAsync();

            try
            {

                // Removes one account at a time and re-reads the cache after each removal, ending
                // when none remain; an exception stops the loop with the remaining accounts left
                // in place.
                while (accounts.Any())
                {
                    await AuthenticationClient.RemoveAsync(accounts.FirstOrDefault());
                    accounts = await AuthenticationClient.GetAccountsAsync();
                };
            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string> {
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                };
                AppCenterAnalyze.AnalyzeError(ex, properties);
            }

        }

        /// <summary>
        /// Shows a warning popup unless silent is true. A null or empty message is replaced by a
        /// fixed default, and outside production the exception's message is appended.
        /// </summary>
        public async Task HandleError(Exception exception, string message = null, bool silent = false)
        {
            try
            {
                if (!silent)
                {
                    if (String.IsNullOrEmpty(message))
                    {
                        message = "Försök igen om en stund";

                        if (!EnvironmentSettings.Instance.ActiveEnvironment.IsProd())
                        {
                            // With a null exception this line throws; the catch below then records
                            // that error and no popup is shown.
                            message += " " + exception.Message; // Testing                        
                        }
                    }

                    var popup = new RgPopInfoConfirm("warning.json", "Något har gått fel", message, "Ok", true);

                    // Failures while building or pushing the popup go to Crashes.TrackError and
                    // are not rethrown, so callers never see an exception from this method.
                    await PopupNavigation.Instance.PushAsync(popup);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return;
            }
        }
    }
}
