/*
 * Shows a compiled XAML page whose bindings resolve against the travelers view model read from
 * AppContext.Instance.
 */
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminRemoveUserPage : ContentPage
    {
        AdminTravelersViewModel _viewModel;
        public AdminRemoveUserPage()
        {
            InitializeComponent();
            // The field and BindingContext end up referring to the same view model object.
            BindingContext = _viewModel = TelteRex.Platform.AppContext.Instance.adminTravelersViewModel;
        }
    }
}
