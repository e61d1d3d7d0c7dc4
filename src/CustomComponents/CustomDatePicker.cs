/*
 * Extends the Xamarin.Forms date picker with two extra settable text properties.
 */
using Xamarin.Forms;

namespace TelteRex.CustomComponents
{
    public class CustomDatePicker : DatePicker
    {
        public string PickerName { get; set; }
        public string EnterText { get; set; }
    }
}
