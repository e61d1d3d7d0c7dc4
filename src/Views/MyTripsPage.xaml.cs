using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using TelteRex.Models;
using TelteRex.Platform;
using TelteRex.ViewModels;
using TelteRex.Models.Trips;
using TelteRex.Models.Travelers;

namespace TelteRex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyTripsPage : ContentPage
	{
		MyTripsViewModel _viewModel;

		public MyTripsPage()
		{
			InitializeComponent();
			// The page shares the global trips view model rather than creating its own, so state
			// persists across page instances.
			BindingContext = _viewModel = AppContext.Instance.MyGlobalTripsViewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Reloads data on every appearance, not only on first construction.
			_viewModel.OnAppearing();
		}

		async void Traveler_Tapped(object sender, EventArgs e)
		{
				((Traveler)((TappedEventArgs)e).Parameter).givenName = "HEJ";
				var s = sender as StackLayout;
				if (s != null)
				{
					// Sets the fixed highlight colour on the tapped traveller's container.
					s.BackgroundColor = Color.FromHex("#F95F62");
				}
		}
		async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			var item = ((ListView)sender).SelectedItem as Trip;
		}

		void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}
	}

}
