/*
 * Code-behind for a trip list view whose handlers react to selecting and tapping rows, with each
 * tap clearing the selection.
 */
using TelteRex.Models;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Trip = TelteRex.Models.Trips.Trip;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOldTripsView : ContentView
    {
        public MyOldTripsView()
        {
            InitializeComponent();
        }
		private async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = ((ListView)sender).SelectedItem as Trip;
		}

		/// <summary>
		/// Resetting SelectedItem to null removes the highlight, so tapping the same row again
		/// counts as a new selection.
		/// </summary>
		private void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}
	}
}
