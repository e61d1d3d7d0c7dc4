// Stand-in for Rg.Plugins.Popup PopupPage: a content page shown on the popup stack above the
// app's pages (see PopupNavigation), with the animation the XAML gives it.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // When true, a click on the background around the popup closes it.
        public bool CloseWhenBackgroundIsClicked { get; set; }

        // How the popup enters and leaves the screen. The phone stand-in draws no frames, so the
        // animation is kept but not played.
        public IPopupAnimation Animation { get; set; }

        // Extra member for the phone stand-in: a click on the background. Closes the popup when it
        // is the top one and CloseWhenBackgroundIsClicked is set; returns whether it was closed.
        public bool SendBackgroundClick()
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (!CloseWhenBackgroundIsClicked || stack.Count == 0 || stack[stack.Count - 1] != this)
            {
                return false;
            }
            PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}
