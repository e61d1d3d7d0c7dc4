using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestTabPage : ContentPage
    {
        public TestTabPage()
        {
            // Builds the page's visual tree from its XAML, compiled ahead of time as the attribute
            // requests; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
