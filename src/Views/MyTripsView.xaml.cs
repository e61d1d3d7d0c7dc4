/*
 * Code-behind for a Xamarin.Forms content view holding a trip list; its tap handler clears the
 * list's selection after each tap.
 */
using TelteRex.Models;
using TelteRex.Services;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Trip = TelteRex.Models.Trips.Trip;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripsView : ContentView
    {
        public MyTripsView()
        {
            InitializeComponent();
        }

        async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as Trip;

        }

        /// <summary>
        /// Setting SelectedItem back to null removes the row highlight, so the same trip can be
        /// tapped and selected again.
        /// </summary>
        void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
