// Stand-in for Xamarin.Essentials PhoneDialer: instead of opening the dialer, prints the line
// "[phone] calls <number>" to standard output.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.Out.WriteLine($"[phone] calls {number.Trim()}");
        }
    }
}
