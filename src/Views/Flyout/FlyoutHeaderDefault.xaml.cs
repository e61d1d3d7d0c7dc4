/*
 * Content view whose whole layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Flyout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeaderDefault : ContentView
    {
        public FlyoutHeaderDefault()
        {
            // Builds the XAML-defined child elements.
            InitializeComponent();
        }
    }
}
