using Xamarin.Forms.Maps;

namespace TelteRex.Models.Places
{
    /// <summary>
    /// A place shown as a pin on the route map.
    /// </summary>
    public class Place
    {
        public string PlaceName { get; set; }
        public string Address { get; set; }
        public Location Location { get; set; }
        public Position Position { get; set; }
    }
}
