// Stand-in for Xamarin.Essentials MainThread: hands the action on to Xamarin.Forms'
// Device.BeginInvokeOnMainThread, whose main-thread loop the phone stand-in runs.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
