/*
 * Shows a popup with an animation, headline, message and button, and builds a spoken announcement
 * from the headline and message. After the page appears, a background task waits three seconds and
 * then sends that announcement through the platform accessibility service. Pressing the button
 * closes the popup before raising the event.
 */
using TelteRex.CustomComponents;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RgSuccess : PopupPage
    {

        public delegate void OnButtonPress();
        public event OnButtonPress onButtonPress;
        public string _accessibilityText = "";
        public RgSuccess(
            string Icon = "",
            string headline = "",
            string message = "",
            string buttonText = ""
        )
        {
            
            InitializeComponent();

            try
            {
                // Icon is used as a file name under the Animations folder, so an empty Icon gives
                // just "Animations/".
                AnimationView.Animation = "Animations/" + Icon;

                _accessibilityText = "Ett pop up fönster med notifikation visas, " + headline + " , " + message;

                Headline.Text = headline;
                Message.Text = message;
                Button.Text = buttonText;
            }
            catch (Exception e)
            {

            }
            

        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The popup is removed before the event fires, so subscribers run after it has closed.
            await Navigation.PopPopupAsync();
            onButtonPress?.Invoke();
        }

        void PlayMessage()
        {
            // This runs on a thread-pool thread started by OnAppearing, so the three-second sleep
            // does not block the UI.
            System.Threading.Thread.Sleep(3000);
            DependencyService.Get<IAccessibilityManager>().sendAccessibility(_accessibilityText);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Task.Run(() => {

                PlayMessage();

            });
        }
    }
}
