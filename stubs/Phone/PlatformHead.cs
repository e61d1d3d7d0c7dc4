// Part of the phone stand-in: what the app's platform head (its Android or iOS project) does
// before `new App()`: it creates AppContext.Instance with its IPlatform and registers the device
// services, the push installation and the screen reader.
using System;
using TelteRex.CustomComponents;
using TelteRex.Services;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public partial class Phone
    {
        // Starts the app as the phone does: TELTEREX_PLATFORM (Android, the default, or iOS) says
        // which phone.
        public static Phone Start()
        {
            return Start(RegisterDeviceServices, () => new TelteRex.App());
        }

        private static void RegisterDeviceServices()
        {
            var ios = Device.RuntimePlatform == Device.iOS;
            TelteRex.Platform.AppContext.Instance = new TelteRex.Platform.AppContext { Platform = new PhonePlatform(ios ? "ios" : "android") };
            var installation = new DeviceInstallationService(ios);
            ServiceContainer.Register<IDeviceInstallationService>(() => installation);
            DependencyService.RegisterSingleton<IAccessibilityManager>(new AccessibilityManager());
        }

        private class PhonePlatform : TelteRex.Platform.IPlatform
        {
            private readonly string _name;

            public PhonePlatform(string name)
            {
                _name = name;
            }

            public string GetName()
            {
                return _name;
            }
        }

        // The screen reader speaks what the app sends it; here it is printed.
        private class AccessibilityManager : IAccessibilityManager
        {
            public void sendAccessibility(string speakText)
            {
                Console.WriteLine("[screen reader] " + speakText);
            }
        }
    }
}
