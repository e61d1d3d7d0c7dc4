using Xamarin.Forms.Maps;

namespace TelteRex.Models.Cars
{
    /// <summary>
    /// A pin on the car map; TypeOfFlag tells the car ("Car") from the pickup and drop-off ("Pin").
    /// </summary>
    public class CustomPin : Pin
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string TypeOfFlag { get; set; }
    }
}
