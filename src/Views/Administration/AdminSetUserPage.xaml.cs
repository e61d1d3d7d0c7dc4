/*
 * Builds the XAML-defined admin page and binds it to the travelers view model taken from
 * AppContext.Instance rather than creating a new one.
 */
using Acr.UserDialogs;
using TelteRex.Helpers;
using TelteRex.Models;
using TelteRex.Platform;
using TelteRex.Services;
using TelteRex.ViewModels;
using TelteRex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSetUserPage : ContentPage
    {
        AdminTravelersViewModel _viewModel;
        public AdminSetUserPage()
        {
            InitializeComponent();

            // The chained assignment stores a typed reference in _viewModel and also makes the
            // same object the page's binding source.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }
    }
}
