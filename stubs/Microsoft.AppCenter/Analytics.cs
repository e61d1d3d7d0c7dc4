// Stand-in for Microsoft.AppCenter.Analytics: TrackEvent writes the line
// "[appcenter] event <name> key=value,..." to standard error instead of sending the event.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            TrackLine.Write("event", name, properties);
        }
    }
}
