/*
 * Edits the test settings: environment, email, phone, traveler count and car id. On save it
 * switches the active environment, rebuilds the authentication client, and stores the settings as
 * JSON under "testsettings". SetEnvironment reads that stored JSON and, outside "prod", switches
 * to AT, FT or ST by substring match on the saved environment. The picker list holds a fixed
 * placeholder entry followed by the test environments.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using TelteRex.Analytic;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Models.Positions;
using TelteRex.Models.Settings;
using TelteRex.Platform;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelteRex.ViewModels
{
    public class TestSettingsViewModel : BaseViewModel
    {
        public Command SaveCommand { get; }

        /// <summary>
        /// Values are copied from testSettings, except the car, which is always set to a fixed
        /// value.
        /// </summary>
        public TestSettingsViewModel(TestSettings testSettings)
        {
           _CurrentEnvironment = testSettings.CurrentEnvironment;
            _CurrentEmail = testSettings.CurrentEmail;
            _CurrentPhone = testSettings.CurrentPhone;
            _CurrentNumberOfTravelers = testSettings.CurrentNumberOfTravelers;
            _CurrentCar = "7351";
            SetEnvironmentList();
            
            SaveCommand = new Command(OnSaveClicked);
        }

        /// <summary>
        /// Assigns the fields directly, so no PropertyChanged is raised for them.
        /// </summary>
        public async Task SetSettings(TestSettings testSettings)
        {
            _CurrentEnvironment = testSettings.CurrentEnvironment;
            _CurrentEmail = testSettings.CurrentEmail;
            _CurrentPhone = testSettings.CurrentPhone;
            _CurrentNumberOfTravelers = testSettings.CurrentNumberOfTravelers;
            _CurrentCar = "7351";
            SetEnvironmentList();

        }

        /// <summary>
        /// Leaves every field null. CurrentEnvironment then falls back to the active environment's
        /// id.
        /// </summary>
        public TestSettingsViewModel()
        {
         
            SaveCommand = new Command(OnSaveClicked); 
             SetEnvironmentList();
        }


        /// <summary>
        /// The environment is switched before SetupAuthenticationClient runs and before the
        /// notification endpoint is read. Both therefore come from the newly chosen environment.
        /// The saved CurrentEnvironment is the raw field, which may be null.
        /// </summary>
        private async void OnSaveClicked(object obj)
        {
            try
            {
                var testSettings = new TestSettings
                {
                    CurrentEmail = _CurrentEmail,
                    CurrentEnvironment = _CurrentEnvironment,
                    CurrentNumberOfTravelers = _CurrentNumberOfTravelers,
                    CurrentPhone = _CurrentPhone
                };
                EnvironmentSettings.Instance.SetEnviroment(_CurrentEnvironment);

                App.SetupAuthenticationClient();
                testSettings.CurrentCar = _CurrentCar;
                App.carId = testSettings.CurrentCar;

                testSettings.CurrentNotificationEnvironMent = EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointNotification;

                var json = JsonConvert.SerializeObject(testSettings);
                await Storage.StoreData("testsettings", json);
                await Application.Current.MainPage.DisplayAlert("Info", "sparat", "ok");


            }
            catch (Exception ex)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(ex, eventDict);
            }
        }



        string _CurrentEnvironment;
        public string CurrentEnvironment
        {
            // A null field reads as the active environment's id.
            get => _CurrentEnvironment ?? EnvironmentSettings.Instance.ActiveEnvironment.Id;
            set
            {
                _CurrentEnvironment = value;
                OnPropertyChanged("CurrentEnvironment");

            }
        }

        string _CurrentEmail;

        public string CurrentEmail
        {
            get => _CurrentEmail;
            set
            {
                _CurrentEmail = value;
                OnPropertyChanged("CurrentEmail");
            }
        }

        string _CurrentPhone;

        public string CurrentPhone
        {
            get => _CurrentPhone;
            set
            {
                _CurrentPhone = value;
                OnPropertyChanged("CurrentPhone");
            }
        }

        string _CurrentNumberOfTravelers;
        public string CurrentNumberOfTravelers
        {
            get => _CurrentNumberOfTravelers;
            set
            {
                _CurrentNumberOfTravelers = value;
                OnPropertyChanged("CurrentNumberOfTravelers");
            }
        }

        string _CurrentCar;
        public string CurrentCar
        {
            get => _CurrentCar;
            set
            {
                _CurrentCar = value;
                OnPropertyChanged("CurrentCar");
            }
        }

        public System.Collections.Generic.List<string> environmentCollection { get; set; }

        /// <summary>
        /// The placeholder string is the first entry, so choosing it sets CurrentEnvironment to
        /// that text.
        /// </summary>
        void SetEnvironmentList()
        {
            System.Collections.Generic.List<string> environmentCollectionData = new System.Collections.Generic.List<string>();

            string firstText = "Välj miljö";
            environmentCollectionData.Add(firstText);

            environmentCollectionData.AddRange(EnvironmentExtensions.TestEnviroments);

            environmentCollection = environmentCollectionData;
        }

        /// <summary>
        /// Needs the global TestSettingsGlobalViewModel in AppContext. Without it, or with no
        /// stored JSON, nothing changes.
        /// </summary>
        public async Task SetEnvironment()
        {
            try
            {
                var json = await Storage.GetData("testsettings");
                if (TelteRex.Platform.AppContext.Instance != null && TelteRex.Platform.AppContext.Instance.TestSettingsGlobalViewModel != null)
                {
                    var currentEnvironment = TelteRex.Platform.AppContext.Instance.TestSettingsGlobalViewModel.CurrentEnvironment;

                    // Only an exact "prod", in any letter case, skips the switch. The switch also
                    // happens only when the stored environment differs from the current one.
                    if (currentEnvironment != null && currentEnvironment.ToLower() != "prod" && json != null)
                    {
                        var testSettings = JsonConvert.DeserializeObject<TestSettings>(json);
                        if (testSettings != null && currentEnvironment != testSettings.CurrentEnvironment)
                        {
                            // The three checks are independent, and the last match wins. For
                            // example, "stat" contains both "at" and "st", so it ends on ST. A
                            // null stored environment throws here, and the catch reports it.
                            if (testSettings.CurrentEnvironment.ToLower().Contains("at"))
                            {
                                EnvironmentSettings.Instance.SetEnviroment("AT");
                                App.SetupAuthenticationClient();
                            }

                            if (testSettings.CurrentEnvironment.ToLower().Contains("ft"))
                            {
                                EnvironmentSettings.Instance.SetEnviroment("FT");
                                App.SetupAuthenticationClient();
                            }

                            if (testSettings.CurrentEnvironment.ToLower().Contains("st"))
                            {
                                EnvironmentSettings.Instance.SetEnviroment("ST");
                                App.SetupAuthenticationClient();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }
        }


    }
}
