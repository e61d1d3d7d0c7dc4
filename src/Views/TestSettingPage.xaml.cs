/*
 * Shows the test-settings screen, bound to the shared view model held by AppContext. Each time the
 * page appears, it reads the stored JSON settings, or builds defaults if none are stored, and
 * passes them to the view model's SetSettings. The picker handler copies the chosen entry from the
 * view model's environment list into CurrentEnvironment.
 */
using System;
using TelteRex.Models.Settings;
using TelteRex.Platform;
using TelteRex.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSettingPage : ContentPage
    {
        TestSettingsViewModel _viewModel;
        public TestSettingPage()
        {
            InitializeComponent();

            // The same instance serves as binding context and as the picker handler's data source,
            // and GetTestSettings updates it through the singleton.
            BindingContext = _viewModel = AppContext.Instance.TestSettingsGlobalViewModel;
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Runs on every appearance, so returning to the page re-reads stored settings.
                await GetTestSettings();
            }
            catch (Exception e)
            { }
        }

        void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var list = _viewModel.environmentCollection;

            var selectedIndex = picker.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected; out-of-range indexes are ignored.
            if (list == null || selectedIndex < 0 || selectedIndex >= list.Count)
                return;

            string item = list[selectedIndex];

            _viewModel.CurrentEnvironment = item;
        }

        public async System.Threading.Tasks.Task GetTestSettings()
        {
            string jsonData = await Helpers.Storage.GetData("testsettings");

            TestSettings testSettings = null;

            // A null result means nothing is stored under the key, so defaults are built instead.
            if (jsonData != null)
            {
                testSettings = JsonConvert.DeserializeObject<TestSettings>(jsonData);
            }
            else
            {
                testSettings = new TestSettings();
                testSettings.CurrentEmail = "tester@example.com";
                testSettings.CurrentEnvironment = "https://api-test.example/api/v1/";
                testSettings.CurrentNumberOfTravelers = "6";
                testSettings.CurrentPhone = "888";
            }

            await AppContext.Instance.TestSettingsGlobalViewModel.SetSettings(testSettings);
        }
    }
}
