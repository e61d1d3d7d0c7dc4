/*
 * Code-behind for a compiled XAML page whose bindings resolve against the admin travelers view
 * model held by the shared application context.
 */
using TelteRex.Models;
using TelteRex.Platform;
using TelteRex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminTravelerEmailPage : ContentPage
    {

        private AdminTravelersViewModel _viewModel;
        public AdminTravelerEmailPage()
        {
            InitializeComponent();

            // The view model is taken from the shared AppContext instance rather than created
            // here, so this page reads the same object as any other code holding that instance.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }
    }
}
