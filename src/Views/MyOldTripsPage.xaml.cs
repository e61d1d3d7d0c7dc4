using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelteRex.Models;
using TelteRex.ViewModels;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOldTripsPage : ContentPage
    {
        MyTripsViewModel _viewModel;

        public MyOldTripsPage()
        {
            InitializeComponent();
            // The view model is one shared instance, so trip data and state carry across pages
            // that use it.
            BindingContext = _viewModel = Platform.AppContext.Instance.MyGlobalTripsViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the list reloads when navigating back.
            _viewModel.OnOldTripsAppearing();
        }

        async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as Trip;
            return;
        }

        /// <summary>
        /// Clearing the selection lets the same trip be selected again on the next tap.
        /// </summary>
        void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
