using Xamarin.Forms;

namespace TelteRex.CustomComponents
{
    /// <summary>
    /// The switch on the trip details page that cancels or rebooks the trip; styled in App.xaml.
    /// </summary>
    public class CustomSwitch : Switch
    {
    }
}
