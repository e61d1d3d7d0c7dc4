/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and binds it to a new
 * SignalRViewModel.
 */
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{    
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignalRTest : ContentPage
    {
        public SignalRTest()
        {
            InitializeComponent();
            // Each page instance creates its own view model, so page instances do not share
            // binding state.
            this.BindingContext = new SignalRViewModel();
        }
    }
}
