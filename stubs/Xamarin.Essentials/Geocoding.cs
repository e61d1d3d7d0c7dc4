// Stand-in for Xamarin.Essentials Geocoding: there is no geocoding service here, so every address
// finds no match (an empty list).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            return Task.FromResult<IEnumerable<Location>>(Array.Empty<Location>());
        }
    }
}
