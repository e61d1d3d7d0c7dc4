/*
 * Shows the admin travelers list: the page binds to a shared view model held by AppContext,
 * reloads its users each time it appears, and clears the list selection after each tap.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppContext = TelteRex.Platform.AppContext;
using TelteRex.ViewModels;
using TelteRex.Platform;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminTravelerUsersPage : ContentPage
    {
        AdminTravelersViewModel _viewModel;

        public AdminTravelerUsersPage()
        {
            InitializeComponent();
            // The page and its bindings use the same view model instance, so calls through
            // _viewModel update what the XAML shows.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }

        protected override async void OnAppearing()
        {
            // Users load before base.OnAppearing runs.
            await _viewModel.SetUsers();
            base.OnAppearing();
        }


        private void UserList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        private void UserList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            var user = listView.SelectedItem as UserViewModel;

        }
    }


}
