/*
 * Shows a popup with an animation, headline, message and two buttons, all set from constructor
 * arguments, and swallows any exception during that setup. Each button handler closes the popup
 * first and then raises its own event, so subscribers run after the page is gone.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RGTester : Rg.Plugins.Popup.Pages.PopupPage
    {

        public event OnButton1Press onButton1Press;

        public delegate void OnButton1Press();

        public event OnButton2Press onButton2Press;

        public delegate void OnButton2Press();

        public string testVar;

        public RGTester(string Icon = "", string sHeadline = "", string sMessage = "", string sButton1Text = "", string sButton2Text = "",
                        bool bBackgroundButton1 = true, bool bBackgroundButton2 = true)
        {
            InitializeComponent();
            testVar = "";
            try
            {
                // The Icon argument is appended to the Animations/ folder, so "x.json" becomes
                // "Animations/x.json".
                AnimationView.Animation = @"Animations/" + Icon;

                Headline.Text = sHeadline;
                Message.Text = sMessage;

                Button1.Text = sButton1Text;
                Button2.Text = sButton2Text;

                // A false flag gives the button a fixed text colour; otherwise the colour from the
                // markup stays.
                if (!bBackgroundButton1)
                {
                    Button1.TextColor = Color.FromHex("#303030");
                }

                if (!bBackgroundButton2)
                {
                    Button2.TextColor = Color.FromHex("#303030");
                }
            }
            catch (Exception)
            {
            }
        }

        private async void Button1Frame_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            // Only the first button copies the testeCodeVar text, and it does so before raising
            // its event so the subscriber can read testVar.
            testVar = testeCodeVar.Text;
            onButton1Press?.Invoke();
        }

        private async void Button2Frame_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            onButton2Press?.Invoke();
        }
    }
}
