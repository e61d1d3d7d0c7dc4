/*
 * Code-behind for an admin travelers list page, bound to a view model shared through AppContext;
 * each appearance is forwarded to that view model, and tapping a row clears the list's selection.
 */
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminTravelerPage : ContentPage
    {
        private AdminTravelersViewModel _viewModel;

        public AdminTravelerPage()
        {
            InitializeComponent();
            // The page binds to the shared AppContext instance rather than a new one, so list
            // state outlives this page.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }

        protected override void OnAppearing()
        {
            _viewModel.OnAppearing();
            base.OnAppearing();
        }

        private async void TravelerList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var traveler = (sender as ListView).SelectedItem as TravelerViewModel;
        }

        /// <summary>
        /// Clearing SelectedItem lets a tapped row be selected again.
        /// </summary>
        private async void TravelerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
    }
}
