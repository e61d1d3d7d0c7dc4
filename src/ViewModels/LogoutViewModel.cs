/*
 * Signs the user out by removing every account from App.AuthenticationClient's cache, then marks
 * the settings view model as logged out and returns the shell to LoginPage. The command acts only
 * after OnAppearing has set HasAppeared, but LogOut can also be called directly. Failures go to
 * analytics and are never rethrown.
 */
using Microsoft.Identity.Client;
using TelteRex.Models.Environment;
using TelteRex.Platform;
using TelteRex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.ViewModels
{
    class LogoutViewModel : BaseViewModel
    {
        public LogoutViewModel()
        {
            LogoutCommand = new Command(OnLogoutClicked);
        }

        public async void OnAppearing()
        {
            HasAppeared = true;
        }

        public Command LogoutCommand { get; }

        private async void OnLogoutClicked(object obj)
        {
            // Taps that arrive before the page has appeared are ignored.
            if(!HasAppeared)
            {
                return;
            }
            await LogOut();
        }

        public async Task LogOut()
        {
            try
            {
                var accounts = await App.AuthenticationClient.GetAccountsAsync();
                try
                {
                    // Accounts are read again after each removal until none remain. An error ends
                    // the loop and is logged, and logout still goes on.
                    while (accounts.Any())
                    {
                        await App.AuthenticationClient.RemoveAsync(accounts.FirstOrDefault());
                        accounts = await App.AuthenticationClient.GetAccountsAsync();
                    }
                }
                catch (Exception e)
                {
                    System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                    Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                    };
                    Analytic.AppCenterAnalyze.AnalyzeError(e, properties);
                }
                var remainingAccounts = await App.AuthenticationClient.GetAccountsAsync();
                // Both flags are reset even if some accounts could not be removed.
                AppContext.Instance.settingsViewModel.ShowLogin = true;
                AppContext.Instance.settingsViewModel.IsUserLoggedIn = false;
                if (remainingAccounts.Count() >= 1)
                {
                    await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                }
                else
                {
                    await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                }
            }
            catch (Exception e)
            {
                System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                // An error here, for example from listing accounts, skips the flag reset and the
                // navigation.
                Analytic.AppCenterAnalyze.AnalyzeError(e, properties);
            }
        }

        /// <summary>
        /// Set by OnAppearing and never cleared in this class.
        /// </summary>
        public bool HasAppeared;
    }
}
