/*
 * Shows a popup page with an animation, headline, message and two buttons, all set once through
 * the constructor. When the page appears, a background task waits three seconds and then sends a
 * summary of the headline and message to the platform accessibility service. Each button first
 * closes the popup and then raises its own event, so subscribers run after the popup is removed.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using TelteRex.CustomComponents;
using System.Threading;

namespace TelteRex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RgConfirmation : PopupPage
    {
        public delegate void OnButton1Press();
        public event OnButton1Press onButton1Press;

        public delegate void OnButton2Press();
        public event OnButton2Press onButton2Press;

        public string _accessibilityText = "";

        public RgConfirmation(String Icon = "", String sHeadline = "", String sMessage = "", String sButton1Text = "", String sButton2Text = "", Boolean bBackgroundButton1 = true, Boolean bBackgroundButton2 = true)
        {
            InitializeComponent();

            try
            {
                // Icon is appended to the Animations folder prefix, so the default empty Icon
                // gives just "Animations/".
                AnimationView.Animation = "Animations/" + Icon;
                Headline.Text = sHeadline;
                Message.Text = sMessage;

                // PlayMessage reads this text later, so it must be built before the page appears.
                _accessibilityText = "Ett pop up fönster visas, " + sHeadline + " , " + sMessage;

                Button1.Text = sButton1Text;
                Button2.Text = sButton2Text;

                // A false flag only sets the button's text to a fixed hex color; the background is
                // not changed here.
                if (bBackgroundButton1 == false)
                {
                    Button1.TextColor = Color.FromHex("#303030");
                }

                if (bBackgroundButton2 == false)
                {
                    Button2.TextColor = Color.FromHex("#303030");
                }
            }
            catch (Exception)
            {                
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on a worker thread so that the three-second sleep in PlayMessage does not block
            // the page from appearing.
            _ = Task.Run(() =>
            {
                PlayMessage();
            });
        }

        private void PlayMessage()
        {
            Thread.Sleep(3000);
            DependencyService.Get<IAccessibilityManager>().sendAccessibility(_accessibilityText);
        }

        private async void Button1Frame_Clicked(object sender, EventArgs e)
        {
            // The pop is awaited before invoking, so a handler that opens another popup runs after
            // this one is gone.
            await Navigation.PopPopupAsync();
            onButton1Press?.Invoke();
            return;
        }

        private async void Button2Frame_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            onButton2Press?.Invoke();
            return;
        }
    }
}
