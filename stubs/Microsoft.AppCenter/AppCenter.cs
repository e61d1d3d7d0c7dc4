// Stand-in for Microsoft.AppCenter's AppCenter: Start only remembers that App Center was started
// (IsStarted); nothing is sent anywhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static volatile bool _started;

        // Extra member, not in the app's calls: true once Start has been called.
        public static bool IsStarted => _started;

        // The app calls Start from OnStart and again when it resets its keys; every call after the
        // first leaves App Center started.
        public static void Start(string appSecret, params Type[] services)
        {
            if (appSecret == null)
            {
                throw new ArgumentNullException(nameof(appSecret));
            }
            _started = true;
        }
    }
}
