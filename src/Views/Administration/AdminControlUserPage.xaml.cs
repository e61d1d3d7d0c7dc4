/*
 * Page whose XAML binds to the admin travelers view model held by AppContext.Instance.
 */
using TelteRex.Models;
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Administration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminControlUserPage : ContentPage
	{
		private AdminTravelersViewModel _viewModel;
		public AdminControlUserPage()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the loaded elements inherit this context.
			BindingContext = _viewModel = AppContext.Instance.adminTravelersViewModel;
		}
	}
}
