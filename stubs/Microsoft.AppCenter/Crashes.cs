// Stand-in for Microsoft.AppCenter.Crashes: TrackError writes the line
// "[appcenter] error <ExceptionType>: <message> key=value,..." to standard error instead of
// sending the error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            TrackLine.Write("error", $"{exception.GetType().FullName}: {exception.Message}", properties);
        }
    }
}
