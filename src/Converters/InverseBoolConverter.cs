using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelteRex.Converters
{
    /// <summary>
    /// Turns true into false and back, e.g. to show an element while a flag is off.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
