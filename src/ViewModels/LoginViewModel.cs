/*
 * Drives sign-in through MSAL: an interactive login (OnLoginClicked or ForcedLoginClicked) or a
 * silent one (TrySilentLogin) yields a token. The token is saved to user settings, Storage and
 * TempStorage and parsed into claims. Token and claims are then pushed into the shared AppContext
 * view models, the traveller list is fetched, and the shell moves to MyTripsPage. An MSAL error
 * whose message carries the password-reset code sends the interactive paths into OnForgotPassword,
 * which makes a second interactive request against the reset authority.
 * AppContext.Instance.isLoggingIn is raised for the interactive flows and lowered as they finish.
 * The remaining members fetch remote app settings and show update popups.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using TelteRex.Data;
using TelteRex.Exceptions;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Models.Errors;
using TelteRex.Models.Travelers;
using TelteRex.Platform;
using TelteRex.Services;
using TelteRex.Services.Remote;
using TelteRex.Services.Settings;
using TelteRex.Services.Traveler;
using TelteRex.Views;
using TelteRex.Views.Popups;
using Sentry;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static TelteRex.Services.B2CAuthState;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.ViewModels
{
    /// <summary>
    /// Resolves its three services once, at construction. All other state it reads or writes lives
    /// on AppContext.Instance and App.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
		/// <summary>
		/// Holds ApiToken and TokenExpires, and each login path writes both once it has a token.
		/// </summary>
		private readonly IUserSettings _userService;
		/// <summary>
		/// Supplies the traveller list that is fetched after the token and claims are in place.
		/// </summary>
		private readonly ITravelerService _travelerService;
		/// <summary>
		/// Used only by TrySilentLogin; the interactive paths call App.AuthenticationClient
		/// directly.
		/// </summary>
		private readonly IB2CAuthClient _authClient;

		public LoginViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
            // GetService yields null for a type the container does not know rather than throwing,
            // so a field is null if its service was never registered.
            _userService = Startup.ServiceProvider.GetService<IUserSettings>();
            _travelerService = Startup.ServiceProvider.GetService<ITravelerService>();
            _authClient = Startup.ServiceProvider.GetService<IB2CAuthClient>();
        }

        public async Task OnAppearing()
        {
            // Loads settings through RemoteAppsettingsService, the same static service that
            // AppNeedsUpdate and OsNeedsUpdate query.
            await GetRemoteAppsetttings();
        }

        public Command LoginCommand { get; }

        /// <summary>
        /// Bound to LoginCommand as an async void handler, so no caller awaits it and its own catch
        /// blocks are the only handling of its failures.
        /// </summary>
        private async void OnLoginClicked(object obj)
        {
            Sentry.SentrySdk.AddBreadcrumb("LoginViewModel", "clicked");
            UserDialogs.Instance.ShowLoading("Loggar in");
            // Set for the whole interactive flow; each way out resets it once the login page has
            // been shown again.
            AppContext.Instance.isLoggingIn = true;
            AuthenticationResult result;
            try
            {
                // ForceLogin makes the provider ask for credentials even when an account is
                // cached, and UIParent is the window the sign-in UI is shown over.
                result = await App.AuthenticationClient.AcquireTokenInteractive(EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes)
                                                .WithPrompt(Prompt.ForceLogin)
                                                .WithParentActivityOrWindow(App.UIParent)
                                                .ExecuteAsync();

                await _userService.ApiToken.Set(result.AccessToken);
                var newExpDate = CommonHelper.GetExpireDate(result);
                await _userService.TokenExpires.Set(newExpDate);
                AppContext.Instance.settingsViewModel.IsUserLoggedIn = true;
                var expireDate = CommonHelper.GetExpireDate(result);
                // GetExpireDate can return null, and only a non-null value is written under the
                // "tokenexpire" key.
                if (expireDate != null)
                {
                    await Storage.StoreData("tokenexpire", expireDate);
                }


                Dictionary<string, string> claims = new Dictionary<string, string>();
                // GetClaims fills the dictionary passed in, which is then shared with the trips
                // view model along with the raw access token.
                CommonHelper.GetClaims(result, claims);
                AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken = result.AccessToken;
                AppContext.Instance.MyGlobalTripsViewModel.CurrentClaims = claims;

                AppContext.Instance.adminTravelersViewModel.SetLoggedInUserFromClaims(claims);
                await AppContext.Instance.TestSettingsGlobalViewModel.SetEnvironment();

                List<Traveler> travelers = await _travelerService.GetTravelersAsync();

                // Every traveller is marked to show trips and gets a display name of given name, a
                // space and surname; givenName "X" and surname "Y" give "X Y".
                foreach (Traveler t in travelers)
                {
                    t.showTrips = true;
                    t.friendlyName = t.givenName + " " + t.surname;
                }
                AppContext.Instance.MyGlobalTripsViewModel.AllTravelers = travelers;
                // Reset to false right after AllTravelers is replaced, as on the other two login
                // paths.
                AppContext.Instance.MyGlobalTripsViewModel.IsInitialized = false;

                // The traveller cache gets a 6-hour lifetime, while the access token is cached
                // without one.
                var expireInHours = 6;
                await TempStorage.StoreTravelers(travelers, expireInHours);
                await TempStorage.StoreAccessToken(result.AccessToken);
                // Notification registration and navigation come last, after every token and
                // traveller value has been stored.
                await AppContext.Instance.notificationViewModel.RegisterDeviceForNotifications();

                await Shell.Current.GoToAsync($"//{nameof(MyTripsPage)}");
                UserDialogs.Instance.HideLoading();
            }
            catch (MsalException ex)
            {
                UserDialogs.Instance.HideLoading();
                // Only a message holding the password-reset code goes to OnForgotPassword. Every
                // other MsalException goes back to LoginPage.
                if (ex.Message != null && ex.Message.Contains("AADB2C90118"))
                {
                    try
                    {
                        result = await OnForgotPassword();
                        // A non-null result means the reset went through: the user goes to
                        // LogoutPage and control falls through to the shared reset of isLoggingIn
                        // and ShowLogin below. A null result returns to LoginPage.
                        if (result != null)
                        {
                            await Shell.Current.GoToAsync($"//{nameof(LogoutPage)}");
                        }
                        else
                        {
                            await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                            AppContext.Instance.isLoggingIn = false;
                            return;
                        }
                    }
                    catch (MsalException msEx)
                    {
                        // OnForgotPassword lets only this code escape. An exception without it is
                        // swallowed here and control falls through to the code after the try.
                        if (msEx.Message != null && msEx.Message.Contains("AADB2C90091"))
                        {
                            await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                            AppContext.Instance.isLoggingIn = false;
                            return;
                        }
                    }
                }
                else
                {
                    // A cancelled login and any other MSAL failure both end on LoginPage with the
                    // flag cleared.
                    if (ex.ErrorCode == "authentication_canceled")
                    {
                        await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                        AppContext.Instance.isLoggingIn = false;
                        return;
                    }
                    else
                    {
                        await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                        AppContext.Instance.isLoggingIn = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Builds the analytics key from the reflected type and method name as
                // "Type:Method", with the full exception text as its value.
                MethodBase method = MethodBase.GetCurrentMethod();
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(ex, properties);
                UserDialogs.Instance.HideLoading();
                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                AppContext.Instance.isLoggingIn = false;

                return;
            }

            // Reached after success and after a reset that led to LogoutPage. ShowLogin is turned
            // off here but not on the early returns above.
            AppContext.Instance.isLoggingIn = false;
            AppContext.Instance.settingsViewModel.ShowLogin = false;
            UserDialogs.Instance.HideLoading();

        }


        /// <summary>
        /// Logs in without UI through _authClient. When a token comes back it does the same
        /// bookkeeping as the interactive paths, but it never touches isLoggingIn.
        /// </summary>
        public async Task TrySilentLogin()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Loggar in");
                var result = await _authClient.SilentLogin();
                // A null result or a missing token leaves every setting unchanged and ShowLogin as
                // it was.
                if (result?.AccessToken != null)
                {
                    await _userService.ApiToken.Set(result.AccessToken);
                    var newExpDate = CommonHelper.GetExpireDate(result);
                    await _userService.TokenExpires.Set(newExpDate);

                    AppContext.Instance.settingsViewModel.IsUserLoggedIn = true;
                    Dictionary<string, string> claims = new Dictionary<string, string>();
                    CommonHelper.GetClaims(result, claims);

                    AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken = result.AccessToken;
                    AppContext.Instance.MyGlobalTripsViewModel.CurrentClaims = claims;

                    AppContext.Instance.adminTravelersViewModel.SetLoggedInUserFromClaims(claims);
                    await AppContext.Instance.TestSettingsGlobalViewModel.SetEnvironment();

                    //Store expires date for account and token
                    string exp = CommonHelper.GetExpireDate(result);
                    if (exp != null)
                    {
                        await Storage.StoreData("tokenexpire", exp);
                    }

                    List<Traveler> travelers = await _travelerService.GetTravelersAsync();
                    // A null or empty list keeps the stored token and claims but skips caching,
                    // notification registration and navigation. ShowLogin is still turned off
                    // below.
                    if (travelers != null && travelers.Count > 0)
                    {
                        foreach (Traveler t in travelers)
                        {
                            t.showTrips = true;
                            t.friendlyName = t.givenName + " " + t.surname;
                        }

                        AppContext.Instance.MyGlobalTripsViewModel.AllTravelers = travelers;
                        AppContext.Instance.MyGlobalTripsViewModel.IsInitialized = false;

                        var expireInHours = 6;
                        await TempStorage.StoreTravelers(travelers, expireInHours);
                        await TempStorage.StoreAccessToken(result.AccessToken);
                        await AppContext.Instance.notificationViewModel.RegisterDeviceForNotifications();
                        await Shell.Current.GoToAsync($"//{nameof(MyTripsPage)}");

                    }
                    AppContext.Instance.settingsViewModel.ShowLogin = false;
                }
            }
            catch (TripserviceApiException ex)
            {
                // An API error hands its response's message to the app's error handler, and any
                // other exception goes there without a message.
                await App.MainApplication.HandleError(ex, ex.ErrorResponse.ErrorMessage);
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        /// <summary>
        /// Makes the same interactive request as OnLoginClicked, but clears Storage first, stops
        /// when the account has no travellers, and rebuilds the authentication client when it
        /// finishes.
        /// </summary>
        public async Task ForcedLoginClicked()
        {
            Sentry.SentrySdk.AddBreadcrumb("LoginViewModel", "clicked");
            UserDialogs.Instance.ShowLoading("Loggar in");
            AppContext.Instance.isLoggingIn = true;
            AuthenticationResult result;
            try
            {
                result = await App.AuthenticationClient.AcquireTokenInteractive(EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes)
                                                .WithPrompt(Prompt.ForceLogin)
                                                .WithParentActivityOrWindow(App.UIParent)
                                                .ExecuteAsync();
                Sentry.SentrySdk.AddBreadcrumb("LoginViewModel", "loggedIn : ");
                // Called before "tokenexpire" is written, so that key is stored after the wipe.
                Storage.ClearStorage();
                var expireDate = CommonHelper.GetExpireDate(result);
                if (expireDate != null)
                {
                    await Storage.StoreData("tokenexpire", expireDate);
                }
                await _userService.ApiToken.Set(result.AccessToken);
                var newExpDate = CommonHelper.GetExpireDate(result);
                await _userService.TokenExpires.Set(newExpDate);
                AppContext.Instance.settingsViewModel.IsUserLoggedIn = true;
                Dictionary<string, string> claims = new Dictionary<string, string>();
                
                CommonHelper.GetClaims(result, claims);
                // Only claims are shared at this point; CurrentAccessToken is set further down,
                // once travellers are known to exist.
                AppContext.Instance.MyGlobalTripsViewModel.CurrentClaims = claims;
                AppContext.Instance.adminTravelersViewModel.SetLoggedInUserFromClaims(claims);
                await AppContext.Instance.TestSettingsGlobalViewModel.SetEnvironment();

                List<Traveler> travelers = await _travelerService.GetTravelersAsync();
                if (travelers != null && travelers.Count > 0)
                {
                    foreach (Traveler t in travelers)
                    {
                        t.showTrips = true;
                        t.friendlyName = t.givenName + " " + t.surname;
                    }
                }
                else
                {
                    // An empty or null traveller list ends the flow here, and the client is rebuilt
                    // as at the end.
                    RgPopInfoConfirm popup = new RgPopInfoConfirm("warning.json", "Något har gått fel", "Inga resenärer är registrerade för denna användare", "Ok", true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                    UserDialogs.Instance.HideLoading();
                    AppContext.Instance.isLoggingIn = false;
                    App.SetupAuthenticationClient();
                    return;
                }

                AppContext.Instance.MyGlobalTripsViewModel.AllTravelers = travelers;
                // The access token reaches the trips view model only on the path where travellers
                // were found.
                AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken = result.AccessToken;
                AppContext.Instance.MyGlobalTripsViewModel.IsInitialized = false;

                var expireInHours = 6;
                await TempStorage.StoreTravelers(travelers, expireInHours);
                await TempStorage.StoreAccessToken(result.AccessToken);
                await AppContext.Instance.notificationViewModel.RegisterDeviceForNotifications();

                await Shell.Current.GoToAsync($"//{nameof(MyTripsPage)}");
                UserDialogs.Instance.HideLoading();
            }
            catch (MsalException ex)
            {
                UserDialogs.Instance.HideLoading();
                // Uses the same routing as OnLoginClicked, except that control falls through to
                // the cleanup after the catch instead of returning.
                if (ex.Message != null && ex.Message.Contains("AADB2C90118"))
                {
                    try
                    {
                        result = await OnForgotPassword();
                        if (result != null)
                        {
                            await Shell.Current.GoToAsync($"//{nameof(LogoutPage)}");

                        }
                        else
                        {
                            await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                        }
                    }
                    catch (MsalException)
                    {
                        // OnForgotPassword rethrows only the user's cancel (AADB2C90091).
                        await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                    }
                }
                else if (ex.ErrorCode != "authentication_canceled")
                {
                    await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                // Unlike OnLoginClicked, a general failure here is not sent to analytics.
                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
            }
            AppContext.Instance.isLoggingIn = false;
            UserDialogs.Instance.HideLoading();
            // Runs after success and after the caught errors; the early return when no travellers
            // exist does the same.
            App.SetupAuthenticationClient();
        }

        /// <summary>
        /// Makes a second interactive request with account selection against the password-reset
        /// authority. It returns the result on success and rethrows only the cancel code. It
        /// returns null for any other failure, logging only non-MSAL ones, so callers treat null as
        /// a failed reset.
        /// </summary>
        private async Task<AuthenticationResult> OnForgotPassword()
        {

            try
            {
                AuthenticationResult result = await App.AuthenticationClient.AcquireTokenInteractive(EnvironmentSettings.Instance.ActiveEnvironment.Msal.Scopes)
                                                    .WithPrompt(Prompt.SelectAccount)
                                                    .WithB2CAuthority(EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthorityPasswordReset)
                                                    .WithParentActivityOrWindow(App.UIParent)
                                                    .ExecuteAsync();
                return result;
            }
            catch (MsalException ex)
            {
                // An MsalException without this code is swallowed and leads to the null return
                // below.
                if (ex.Message != null && ex.Message.Contains("AADB2C90091"))
                {
                    // "throw ex" resets the stack trace of the original exception.
                    throw ex;
                }
            }
            catch (Exception e)
            {
                MethodBase method = MethodBase.GetCurrentMethod();
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, properties);
            }
            return null;
        }

        private async Task GetRemoteAppsetttings()
        {
            // Awaited by OnAppearing before the page is used.
            await RemoteAppsettingsService.GetRemoteAppsettings();
        }

        public bool AppNeedsUpdate()
        {
            // Delegates to RemoteAppsettingsService, which OnAppearing queried when the page
            // appeared.
            return RemoteAppsettingsService.NeedAppUpdate();
        }

        public bool OsNeedsUpdate()
        {
            return RemoteAppsettingsService.NeedOsUpdate();
        }

        /// <summary>
        /// If a popup is already showing, waits 2.5 s and, if one is still on the stack, pops the
        /// top one before pushing the update notice. With several stacked, only one is removed.
        /// </summary>
        public async Task UpdateAppPopup()
        {
            try
            {
                RgPopInfoConfirm updateAppPopup = new RgPopInfoConfirm("warning.json", "Uppdatering behövs", "Gå till AppStore/Google Play och hämta senaste versionen av appen", "Ok", true);
                // The attached handler has an empty body, so pressing the button only closes the
                // popup as the popup itself handles it.
                updateAppPopup.onButton1Press += UpdateAppPopup_onButton1Press;
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Task.Delay(2500);
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    }
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(updateAppPopup, true);
            }
            catch (Exception e)
            {
                // Failures are reported to crash tracking and never shown to the user.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        private void UpdateAppPopup_onButton1Press()
        {
            
        }

        /// <summary>
        /// Works like UpdateAppPopup, but without a button handler.
        /// </summary>
        public async Task UpdateOsPopup()
        {
            try
            {
                RgPopInfoConfirm popup = new RgPopInfoConfirm("warning.json", "Uppdatering behövs", "Snart slutar vi stödja den här versionen av Android/IOS. Du behöver uppdatera din telefon.", "Ok", true);
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Task.Delay(2500);
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    }
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
    }
}
