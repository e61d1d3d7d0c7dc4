/*
 * Forwards analytics events and handled exceptions to App Center; a failure while tracking an
 * event is reported as an error instead of reaching the caller.
 */
using System.Collections.Generic;
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TelteRex.Analytic
{
    public static class AppCenterAnalyze
    {
        /// <summary>
        /// Function to handle App center anaylytics
        /// </summary>
        public static void AnalyzeEvent(string eventName, Dictionary<string, string> properties)
        {
            try
            {
                Analytics.TrackEvent(eventName, properties);
            }
            catch (Exception AppCenterError)
            {
                // The fixed property marks this report as an analytics failure; the caller's event
                // properties are not attached.
                Crashes.TrackError(AppCenterError, new Dictionary<string, string> { { "VeldeBex", "Error Analytics" } });
            }
        }

        public static void AnalyzeError(Exception AppCenterError, Dictionary<string, string> properties)
        {
            // There is no try/catch here, so a failure in error tracking reaches the caller.
            Crashes.TrackError(AppCenterError, properties);
        }
    }
}
