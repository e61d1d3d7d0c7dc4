/*
 * Shows the user's trips in a tabbed page whose binding context is the shared view model held by
 * AppContext.Instance, not a model of its own. When the page appears, it forwards that to the
 * model. List taps and selections only clear the highlight. Switching tabs sets the model's tab
 * title, and for the second tab it also calls the model's old-trips hook.
 */
using TelteRex.Platform;
using TelteRex.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelteRex.ViewModels;
using TelteRex.Models.Notifications;
using TelteRex.Views.Notifications;
using static TelteRex.Platform.AppInterfaces.MobileInterfaces;
using AppContext = TelteRex.Platform.AppContext;
using Trip = TelteRex.Models.Trips.Trip;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripsTabPage : ContentPage
    {
        private MyTripsViewModel _viewModel;
        public MyTripsTabPage()
        {
            InitializeComponent();

            // The same model instance is both the binding source and the target of lifecycle
            // calls, so state set on it elsewhere in the app shows up here.
            BindingContext = _viewModel = AppContext.Instance.MyGlobalTripsViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();            
        }

        async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            // This also returns when SelectedItem is null, which is what the deselect below
            // produces when it raises this event again.
            if (!(listView.SelectedItem is Trip item))
                return;

            // Manually deselect item.
            listView.SelectedItem = null;
        }
        
        void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;
            
             
            // Manually deselect item.
            listView.SelectedItem = null;
        }

        void MyTripsTabView_SelectionChanged(System.Object sender, Xamarin.CommunityToolkit.UI.Views.TabSelectionChangedEventArgs e)
        {
            try
            {

           
            // Index 0 is the first tab and index 1 the second; any other index leaves the title
            // unchanged.
            var selectedIndex = ((Xamarin.CommunityToolkit.UI.Views.TabView)sender).SelectedIndex;

         

            // When the shared model is null, tab changes do nothing.
            if(AppContext.Instance.MyGlobalTripsViewModel != null)
                switch (selectedIndex)
                {
                    case 0:
                        {
                            AppContext.Instance.MyGlobalTripsViewModel.TabViewTitle = "VeldeBex";                           
                            break;
                        }
                    case 1:
                        {
                            AppContext.Instance.MyGlobalTripsViewModel.TabViewTitle = "Avslutade";
                            // Only the second tab calls this, so it runs again each time that tab
                            // is chosen.
                            AppContext.Instance.MyGlobalTripsViewModel.OnOldTripsAppearing();

                          

                            break;
                        }
                  
                }
            }
            catch (Exception eX)
            {
               
            }
        }
    }
 
}
