/*
 * Shared app-wide state reached through the static Instance: the platform object, several view
 * models and the isLoggingIn flag. Instance is a settable static, so it stays null until something
 * assigns it.
 */
using TelteRex.ViewModels;

namespace TelteRex.Platform
{
    public class AppContext
    {
        public static AppContext Instance { get; set; }
        public IPlatform Platform { get; set; }
        public MyTripsViewModel MyGlobalTripsViewModel { get; set; }
        public TestSettingsViewModel TestSettingsGlobalViewModel { get; set; }
        public SignalRViewModel signalRViewModel { get; set; }
        public NotificationViewModel notificationViewModel { get; set; }
        public AdminTravelersViewModel adminTravelersViewModel { get; set; }
        public SettingsViewModel settingsViewModel { get; set; }
        public bool isLoggingIn { get; set; }
    }
}
