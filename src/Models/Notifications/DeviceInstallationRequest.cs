using System.Collections.Generic;

namespace TelteRex.Models.Notifications
{
    /// <summary>
    /// The device's push installation, posted to the notification back end with the travellers'
    /// ids as tags.
    /// </summary>
    public class DeviceInstallationRequest
    {
        public string InstallationId { get; set; }
        public string Platform { get; set; }
        public string PushChannel { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }

    /// <summary>
    /// An iOS push message as the phone hands it over: its "aps" part.
    /// </summary>
    public class IosConvertObject
    {
        public Aps aps { get; set; }
    }
}
