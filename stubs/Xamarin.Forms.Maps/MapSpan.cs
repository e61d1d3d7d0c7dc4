// Stand-in for Xamarin.Forms.Maps MapSpan and Distance: the region a map shows, given by its
// centre and the distance from the centre to its edge.
namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }
    }
}
