/*
 * Contract for push registration data: a token, a device id, tag-based installation requests and
 * an event raised when configuration completes.
 */
using TelteRex.Models.Notifications;
using System;

namespace TelteRex.Services
{
    public interface IDeviceInstallationService
    {
        event EventHandler<EventArgs> OnConfigurationCompleted;
        void RaiseOnCompleted();
        string Token { get; set; }
        string GetDeviceId();
        DeviceInstallationRequest GetDeviceInstallation(params string[] tags);
        bool NotificationsSupported { get; }
    }
}
