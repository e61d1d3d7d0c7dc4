// Stand-in helper for the Microsoft.AppCenter Analytics and Crashes stand-ins: writes one report
// line to standard error, each value on that line without newlines and cut to 200 characters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    internal static class TrackLine
    {
        private const int MaxValueLength = 200;

        public static void Write(string kind, string text, IDictionary<string, string> properties)
        {
            var line = $"[appcenter] {kind} {Clean(text)}";
            if (properties != null && properties.Count > 0)
            {
                line += " " + string.Join(",", properties.Select(p => $"{Clean(p.Key)}={Clean(p.Value)}"));
            }
            Console.Error.WriteLine(line);
        }

        private static string Clean(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            value = value.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            return value.Length <= MaxValueLength ? value : value.Substring(0, MaxValueLength) + "...";
        }
    }
}
