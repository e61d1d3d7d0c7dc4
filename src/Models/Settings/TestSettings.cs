/*
 * Groups the currently chosen test values: environment, notification environment, email, phone,
 * traveler count and car. All of them are strings, including the count.
 */
namespace TelteRex.Models.Settings
{
    public class TestSettings
    {
        public string CurrentEnvironment { get; set; }
        public string CurrentNotificationEnvironMent { get; set; }
        public string CurrentEmail { get; set; }
        public string CurrentPhone { get; set; }
        public string CurrentNumberOfTravelers { get; set; }
        public string CurrentCar { get; set; }
    }
}
