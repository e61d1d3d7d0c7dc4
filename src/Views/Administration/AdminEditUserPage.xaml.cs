/*
 * Code-behind that builds the compiled XAML page and binds it to a view model held by the app-wide
 * context.
 */
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditUserPage : ContentPage
    {
        readonly AdminTravelersViewModel _viewModel;

        public AdminEditUserPage()
        {
            InitializeComponent();
            // The binding context and the field both refer to that one shared view model object.
            BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
        }
    }
}
