/*
 * Holds the minimum app and OS version strings for Android and for iOS, each defaulting to "0.0.0"
 * rather than null.
 */
namespace TelteRex.Models
{
    public class AppConfig
    {
        public AppMeta Android { get; set; } = new AppMeta();
        public AppMeta Ios { get; set; } = new AppMeta();

        public class AppMeta
        {
            public string MinReqAppVersion { get; set; } = "0.0.0";
            public string MinReqOsVersion { get; set; } = "0.0.0";
        }
    }
}
