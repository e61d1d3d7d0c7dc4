/*
 * Displays a Xamarin.Forms page for adding a user, bound to the admin travelers view model held by
 * the app-wide context.
 */
using TelteRex.Platform;
using TelteRex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminAddUserPage : ContentPage
    {
        private AdminTravelersViewModel _viewModel;
        public AdminAddUserPage()
        {
            InitializeComponent();
            // The view model is taken from the AppContext singleton instead of being created here,
            // so its state outlives this page and is shared through that instance.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }
    }
}
