/*
 * Shows a popup with a headline, a message and a button, and keeps a spoken summary of the
 * headline and message. Three seconds after the popup appears, it sends that summary to the
 * platform accessibility service. Pressing the button closes the popup, then raises onButtonPress.
 */
using TelteRex.CustomComponents;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TripNotification : PopupPage
	{
        public delegate void OnButtonPress();
        public event OnButtonPress onButtonPress;
        public string _accessibilityText = "";
        public TripNotification(string headline, string message, string buttonText)
        {
            InitializeComponent();
            try
            {
                Headline.Text = headline;
                Message.Text = message;
                // Stored for PlayMessage, which reads it after its delay.
                _accessibilityText = "Ett pop up fönster med notifikation visas, " + headline + " , " + message;
                Button.Text = buttonText;

            }
            catch (Exception)
            {
            }
        }
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // The popup is closed before subscribers run.
            await Navigation.PopPopupAsync();
            onButtonPress?.Invoke();
        }
        void PlayMessage()
        {
            Thread.Sleep(3000);
            DependencyService.Get<IAccessibilityManager>().sendAccessibility(_accessibilityText);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on a thread-pool thread, so the three-second sleep in PlayMessage does not
            // block the UI thread.
            Task.Run(() =>
            {
                PlayMessage();
            });
        }
    }
}
