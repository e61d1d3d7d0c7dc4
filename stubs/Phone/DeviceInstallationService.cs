// Part of the phone stand-in: the phone's push installation, which the platform head gives the
// app as IDeviceInstallationService. The device id and the push channel (the token the push
// service would hand out) are made once and kept in the device's Preferences, so the next start
// has the same ones.
using System;
using System.Linq;
using TelteRex.Models.Notifications;
using TelteRex.Services;
using Xamarin.Essentials;

namespace PhoneStandIn
{
    public class DeviceInstallationService : IDeviceInstallationService
    {
        private const string DeviceIdKey = "phone_device_id";
        private const string PushChannelKey = "phone_push_channel";

        private readonly bool _ios;

        public DeviceInstallationService(bool ios)
        {
            _ios = ios;
        }

        public event EventHandler<EventArgs> OnConfigurationCompleted;

        public string Token
        {
            get => Kept(PushChannelKey);
            set => Preferences.Set(PushChannelKey, value);
        }

        public bool NotificationsSupported => true;

        public void RaiseOnCompleted()
        {
            OnConfigurationCompleted?.Invoke(this, EventArgs.Empty);
        }

        public string GetDeviceId()
        {
            return Kept(DeviceIdKey);
        }

        public DeviceInstallationRequest GetDeviceInstallation(params string[] tags)
        {
            return new DeviceInstallationRequest
            {
                InstallationId = GetDeviceId(),
                Platform = _ios ? "apns" : "fcm",
                PushChannel = Token,
                Tags = tags.ToList()
            };
        }

        private static string Kept(string key)
        {
            var value = Preferences.Get(key, null);
            if (value == null)
            {
                value = Guid.NewGuid().ToString("N");
                Preferences.Set(key, value);
            }
            return value;
        }
    }
}
