// Stand-in for Xamarin.Essentials Browser: instead of opening the page, prints the line
// "[browser] opens <uri>" to standard output, which is what the phone would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return OpenAsync(new Uri(uri), launchMode);
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            Console.Out.WriteLine($"[browser] opens {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
