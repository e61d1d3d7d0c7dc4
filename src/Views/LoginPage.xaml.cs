/*
 * Code-behind for the login screen, which on each appearance checks for required app or OS
 * updates, shows the login button and tries a silent login, logging out and reporting the error if
 * any step throws. Two hidden tap counters open developer paths: one navigates to the test
 * settings page outside production, the other, in production only, pushes a PIN popup whose
 * confirm button switches authentication to the test-mode authority and forces a login. Both
 * counters are reset to zero whenever the page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelteRex.Analytic;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Models.Settings;
using TelteRex.ViewModels;
using TelteRex.Views.Popups;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage
    {
        /// <summary>
        /// Taps on the first hidden gesture; counts up to 5, and only from then on does a tap
        /// navigate.
        /// </summary>
        private int counterClicked;
        /// <summary>
        /// Taps on the test gesture; reset by OnAppearing and by PopUpTester.
        /// </summary>
        private int testCounterClicked;
        private LoginViewModel _viewModel;
        /// <summary>
        /// Kept in a field so the confirm handler can read the value entered in the popup.
        /// </summary>
        private RGTester testPopUp;

        public LoginPage() {
            InitializeComponent();
            BindingContext = _viewModel = new LoginViewModel();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            if (EnvironmentExtensions.IsProd(EnvironmentSettings.Instance.ActiveEnvironment) == false) {
                // Taps one to five raise the counter from 0 to 5; the sixth and every later tap
                // navigates until OnAppearing resets it.
                if(counterClicked >= 5){
                    await Shell.Current.GoToAsync("TestSettingPage");                
                }
                else{
                    counterClicked++;
                }
            }
        }
        
        private async void TapTestGesture_Tapped(object sender, EventArgs e) {
            var isProduction = EnvironmentExtensions.IsProd(EnvironmentSettings.Instance.ActiveEnvironment);
            
            if (isProduction == false) {
                return;
            }
            
            testCounterClicked++;
            // Incremented before the check, so the fifth tap opens the popup.
            if (testCounterClicked >= 5) {
                await PopUpTester();
            }
        }
        

        protected override async void OnAppearing() {
            counterClicked = 0;
            testCounterClicked = 0;

            // Returns before HideLoading and base.OnAppearing, so nothing else in this method runs
            // while a login is in progress.
            if (AppContext.Instance.isLoggingIn) return; // Prevent another login event running when cancel other login dialogue
            try {
                await _viewModel.OnAppearing();

                // A required app update blocks the login flow entirely; an OS update only shows a
                // popup and then login continues.
                if (_viewModel.AppNeedsUpdate()) {
                    await _viewModel.UpdateAppPopup();
                }
                else {
                    if (_viewModel.OsNeedsUpdate()) {
                        await _viewModel.UpdateOsPopup();
                    }

                    ShowLoginContent();

                    await _viewModel.TrySilentLogin();
                }
            }
            catch (Exception e) {
                var methodInfo = System.Reflection.MethodBase.GetCurrentMethod();

                // One entry keyed by the reflected type and method names, holding the full
                // exception text.
                Dictionary<string, string> properties = new Dictionary<string, string> {
                    {
                        methodInfo.ReflectedType.Name + ":" + methodInfo.Name,
                        e.ToString()
                    }
                };


                AppCenterAnalyze.AnalyzeError(e, properties);


                // HelpLink is read before logout and parsed only after the logout has completed.
                var errorJson = e.HelpLink;
                var logoutViewModel = new LogoutViewModel();
                await logoutViewModel.LogOut();
                CommonHelper.ParseError(errorJson);
            }

            UserDialogs.Instance.HideLoading();
            
            base.OnAppearing();
        }

        private void ShowLoginContent() {
            LoginButton.IsVisible = true;
        }

        public async Task GetTestSettings() {
            // Falls back to built-in defaults when nothing is stored under this key; otherwise the
            // stored JSON is deserialized.
            var testSettings = await Storage.GetData("testsettings");
            TestSettings settings = null;
            if (testSettings != null) {
                settings = JsonConvert.DeserializeObject<TestSettings>(testSettings);
            }
            else {
                settings = new TestSettings();
                settings.CurrentEmail = "test.user@mail.example";
                settings.CurrentEnvironment = "https://test-service.example/api/v1/";
                settings.CurrentNumberOfTravelers = "6";
                settings.CurrentPhone = "888";
            }

            var testSettingsView = new TestSettingsViewModel(settings);
            // Published through the shared AppContext so other pages can read the same test
            // settings.
            AppContext.Instance.TestSettingsGlobalViewModel = testSettingsView;
        }

        public async Task PopUpTester() {
            // Resetting here means another five taps are needed to reopen the popup.
            testCounterClicked = 0;
 
            const string prompt         = "Enter Pin Code";
            const string fileName       = "id.json";
            const string initialTitle   = "Test Area";
            const string confirmSave    = "Confirm";
            const string cancel         = "Cancel";
            const bool silent           = true;
            const bool readOnly         = false;

            testPopUp = new RGTester(fileName, initialTitle, prompt, confirmSave, cancel, silent, readOnly);
            testPopUp.onButton1Press += TestPopUp_onButton1Press;
            testPopUp.onButton2Press += TestPopUp_onButton2Press;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(testPopUp);
        }

        private async void TestPopUp_onButton2Press() {

        }

        private async void TestPopUp_onButton1Press() {
            // Button 1 Clicked
            if (testPopUp.testVar == "<TEST_PIN_CODE>")
            {
                // The forced login runs only if switching the authentication client to the
                // test-mode authority reports success.
                if(App.SetupAuthenticationClient(EnvironmentSettings.Instance.ActiveEnvironment.Msal.AuthoritySigninTestMode) == true){
                    await _viewModel.ForcedLoginClicked();
                }
            }
            else {
                await DisplayAlert("Information", "Code wrong", "OK");
            }
        }
    }
}
