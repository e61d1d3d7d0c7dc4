using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Popups
{
    /// <summary>
    /// Api för Information/Delete - Visar ikon, rubrik, meddelande i två textfält (bold och vanlig), och en knapp. Parametrar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RgPopInfoConfirm : PopupPage
    {
        // Meddelar den som använder denna sidan när knappen trycks
        public delegate void OnButton1Press();
        /// <summary>
        /// Null until a caller subscribes; invocation uses ?. so no handler is needed.
        /// </summary>
        public event OnButton1Press onButton1Press;

        /// <summary>
        /// Pop up - Shows an animation, two text controls and a button. Delegate (button press) for controlling page flow.
        /// </summary>
        /// <param name="Icon">JSON file name in the Animations folder</param>
        /// <param name="sHeadline">First text field, the bold one</param>
        /// <param name="sMessage">Second text field, the smaller one</param>
        /// <param name="sButton1Text">Button text</param>
        /// <param name="bBackgroundButton1">If false, the button text gets a darker colour</param>
        public RgPopInfoConfirm(string Icon = "", string sHeadline = "", string sMessage = "", string sButton1Text = "", bool bBackgroundButton1 = true)
        {
            InitializeComponent();

            // Any exception while setting the animation, texts or colour is swallowed, so the
            // popup still opens with whatever was set before the failure.
            try
            {
                //Load animation from JSON file
                AnimationView.Animation = "Animations/" + Icon;

                //Write text strings in label controls
                Headline.Text = sHeadline;
                Message.Text = sMessage;
                Button1.Text = sButton1Text;

                //Text colour of button
                if (!bBackgroundButton1) Button1.TextColor = Xamarin.Forms.Color.FromHex("#303030");
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Async void because it is a XAML Clicked handler; exceptions from PopPopupAsync are not
        /// observed by the caller.
        /// </summary>
        private async void Button1Frame_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            // The event fires only after the popup has been popped, so a handler can push or pop
            // pages without this popup still on the stack.
            onButton1Press?.Invoke();
        }
    }

}
