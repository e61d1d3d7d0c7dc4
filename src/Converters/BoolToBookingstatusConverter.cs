/*
 * Turns a booking flag into a Swedish status label for display, and that label back into a flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelteRex.Converters
{
    /// <summary>
    /// Shows whether a trip is booked: true is "Bokad", false "Avbokad".
    /// </summary>
    public class BoolToBookingstatusConverter : IValueConverter
    {
        private const string Booked = "Bokad";
        private const string Cancelled = "Avbokad";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed true, null included, shows the cancelled label.
            return value is bool isBooked && isBooked ? Booked : Cancelled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact booked label gives true; any other value, null included, gives false.
            return Booked.Equals(value);
        }
    }
}
