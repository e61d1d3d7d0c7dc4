/*
 * Page bound to the admin travelers view model from AppContext that, each time it appears, sets
 * the logged-in user as that view model's current user.
 */
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSettingsUserPage : ContentPage
    {
        private AdminTravelersViewModel _viewModel;

        public AdminSettingsUserPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }

        protected async override void OnAppearing()
        {
            // base.OnAppearing runs only after this call completes, but the caller of OnAppearing
            // continues as soon as the await yields.
            await _viewModel.SetLoggedInUserAsCurrentUser();
            base.OnAppearing();
        }
    }
}
