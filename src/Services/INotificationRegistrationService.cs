/*
 * Contract for registering this device for notifications under optional tags.
 */
using System.Threading.Tasks;

namespace TelteRex.Services
{
    public interface INotificationRegistrationService
    {
        Task RegisterDeviceAsync(params string[] tags);
    }
}
