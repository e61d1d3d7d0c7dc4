/*
 * Backs a page that builds a new item from two text fields, and also opens several popup pages on
 * command. Save stays disabled until both Text and Description hold non-blank text, and every
 * property change re-checks that rule. Saving creates an Item with a fresh GUID id, hands it to
 * DataStore, and only then navigates back one level. The popup commands push pages onto the Rg
 * popup stack. Two of them catch failures and report them to App Center analytics under the name
 * reflection gives for the running method.
 */
using System;
using TelteRex.Models;
using TelteRex.Views.Popups;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelteRex.ViewModels
{
    public class NewItemViewModel : BaseViewModel
    {
        private string text;
        private string description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // SetProperty raises PropertyChanged, and each change makes SaveCommand query
            // ValidateSave again, so the Save button follows the typed text.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            // Each popup command wraps an async method in an async lambda, so the command returns
            // before the popup is shown.
            RGConfirmationCommand = new Command(async () => await OnRgConfirmation());
            RGSuccessCommand = new Command(async () => await PopUpSuccess());
            RGCTesterCommand = new Command(async () => await PopUpTester());
            TripNotificationCommand = new Command(async () => await PopUpConfirmation());
            
        }

        public Command RGConfirmationCommand { get; }
        public Command RGSuccessCommand { get; }
        public Command RGCTesterCommand { get; }
        public Command TripNotificationCommand { get; }

        async Task OnRgConfirmation()
        {
            string message = "Warning";
           
            var popup = new RgConfirmation("warning.json", "Information", message, "Ok", "Avbryt",true, false);
            await PopupNavigation.Instance.PushAsync(popup);
        }

        public async Task PopUpSuccess()
        {
            string message = "Headline";
            string submessage = "det gick fint";
            var popup = new RgSuccess("success.json", message, submessage, "Ok");
            await PopupNavigation.Instance.PushAsync(popup);
        }

        public async Task PopUpTester()
        {
            // A failure to build or push the popup is reported to analytics rather than thrown to
            // the command.
            try
            {
                string message = "Enter Pin Code";
                var popup = new RGTester("id.json", "Test Area", message, "Confirm", "Cancel",true ,false);
                await PopupNavigation.Instance.PushAsync(popup);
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

        public async Task PopUpConfirmation()
        {
            try
            {
                var popup = new TripNotification("HEADLINE", "Nu är detta ett meddelande", "Buttontext");
                await PopupNavigation.Instance.PushAsync(popup);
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

        /// <summary>
        /// Both fields must contain a non-whitespace character. For example, Text "a" with
        /// Description "  " gives false, and a null field also gives false.
        /// </summary>
        private bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(text)
                && !String.IsNullOrWhiteSpace(description);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// The item is stored before navigating, so the page closes only after AddItemAsync
        /// completes.
        /// </summary>
        private async void OnSave()
        {
            // Guid.NewGuid gives each saved item a new string id, so saving the same text twice
            // makes two items.
            Item newItem = new Item()
            {
                Id = Guid.NewGuid().ToString(),
                Text = Text,
                Description = Description
            };

            await DataStore.AddItemAsync(newItem);

            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
    }
}
