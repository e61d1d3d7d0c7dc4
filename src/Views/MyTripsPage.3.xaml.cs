using TelteRex.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripsPage : ContentPage
    {
        public MyTripsPage()
        {
            // Builds the XAML tree; TravelerList and TripList stay null until this runs.
            InitializeComponent();
        }
    }
}
