/*
 * Holds the app version, build number and login state, and runs a repeating timer that renews the
 * access token when it is close to expiry. The constructor takes the user settings and B2C auth
 * client from the app's service provider. StartBackgroundTimer drives CheckBackgroundTasks every
 * 30 seconds, and that does work only while IsUserLoggedIn is true. CheckAccessToken performs a
 * silent login and writes the new token and expiry to several stores. SetNavigationListeners must
 * be called once Shell.Current exists. It then tracks the presented page, and leaving trip pages
 * clears the global trips view model's initialized flags.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using TelteRex.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AppCenter.Crashes;
using TelteRex.Services.Settings;
using TelteRex.Services;
using TelteRex.Platform;
using TelteRex.Views;
using TelteRex.Data;

namespace TelteRex.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public Xamarin.Forms.Page CurrentPage { get; set; }
        public SettingsViewModel()
        {
            _showLogin = true;
            IsUserLoggedIn = false;
            VersionNumber = $"{AppInfo.Version.ToString()}";
            BuildNumber = $"{AppInfo.BuildString}";
            _userService = Startup.ServiceProvider.GetService<IUserSettings>();
            _b2CAuthClient = Startup.ServiceProvider.GetService<IB2CAuthClient>();
        }

        Shell shell;
        /// <summary>
        /// When Shell.Current is null, no listener is attached. Each call subscribes again, so two
        /// calls make OnShellNavigated run twice per navigation.
        /// </summary>
        public void SetNavigationListeners()
        {
            shell = Shell.Current;
            if (shell != null)
            {
                shell.Navigated += OnShellNavigated;
            }
        }
        void OnShellNavigated(object sender, ShellNavigatedEventArgs e)
        {
            // CurrentItem.CurrentItem is the active ShellSection, and its PresentedPage is the
            // page now on top of that section.
            var currentShellItem = shell.CurrentItem.CurrentItem;
            var presentedPage = ((IShellSectionController)currentShellItem).PresentedPage;

            var previousPageName = "";
            if (CurrentPage != null)
            {
                previousPageName = CurrentPage.GetType().Name;
            }
            var presentedPageName = presentedPage.GetType().Name;

            if (CurrentPage != null)
            {
                // Flags reset only when the previous page type name contains "Trip" and the new
                // one contains neither "Trip" nor "Map". For example, a move from a Trip page to a
                // Map page keeps them. The first navigation never resets, because CurrentPage is
                // still null.
                if (previousPageName.Contains("Trip") && !presentedPageName.Contains("Trip") && !presentedPageName.Contains("Map"))
                {
                    TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel.IsOldInitialized = false;
                    TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel.IsInitialized = false;
                }
            }


            CurrentPage = ((IShellSectionController)currentShellItem).PresentedPage;
        }
        private bool _showLogin;
        private bool _isUserLoggedIn;

        public bool ShowLogin
        {
            get => _showLogin;
            set => SetProperty(ref _showLogin, value);
        }

        public string VersionNumber { get; private set; }

        public string BuildNumber { get; private set; }

        private MyTimer _controlTimer = null;

        public async Task StartBackgroundTimer()
        {
            if (_controlTimer == null)
            {
                // 30 divided by 1 gives an interval of 30 seconds. The timer loops until
                // StopBackgroundTimer is called.
                _controlTimer = new MyTimer(TimeSpan.FromSeconds((double)30 / 1), CheckBackgroundTasks, isLoop: true);
                _controlTimer.Start();
            }
            else
            {
                // A second start reuses the existing timer through Stop then Start, rather than
                // creating another one.
                _controlTimer.Stop();
                _controlTimer.Start();
            }
        }

        public async Task StopBackgroundTimer()
        {
            if (_controlTimer != null)
                _controlTimer.Stop();
        }

        private readonly IUserSettings _userService;
        private readonly IB2CAuthClient _b2CAuthClient;

        /// <summary>
        /// Async void timer callback. Nothing runs while the user is logged out.
        /// </summary>
        private async void CheckBackgroundTasks()
        {
            if (_isUserLoggedIn)
            {
                await CheckAccessToken();
                await Task.Delay(2500);
            }
        }

        public async Task CheckAccessToken()
        {
            var minutesExpired = CommonHelper.MinutesTokenExpired(await _userService.TokenExpires.Get());

            // Renewal happens only when the value the helper computes from the stored expiry is
            // below 1.
            if (minutesExpired < 1)
            {
                try
                {
                    var result = await _b2CAuthClient.SilentLogin();

                    // A null result or a null token leaves every stored value unchanged.
                    if (result?.AccessToken != null)
                    {
                        await _userService.ApiToken.Set(result.AccessToken);

                        var expireDate = CommonHelper.GetExpireDate(result);

                        await _userService.TokenExpires.Set(expireDate);

                        // The sign-in also keeps the token and its expiry in storage and for
                        // the admin calls; they get the renewed ones too.
                        await TempStorage.StoreAccessToken(result.AccessToken);
                        await Storage.StoreData("tokenexpire", expireDate);
                        TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken = result.AccessToken;
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to App Center Crashes, so one failed renewal does not stop later
                    // timer ticks.
                    Crashes.TrackError(ex);
                }
            }
        }

        

        public bool IsUserLoggedIn
        {
            get => _isUserLoggedIn;
            set
            {
                // PropertyChanged is raised only on an actual change.
                if (_isUserLoggedIn != value)
                {
                    _isUserLoggedIn = value;
                    OnPropertyChanged("IsUserLoggedIn");
                }
            }
        }
    }
}
