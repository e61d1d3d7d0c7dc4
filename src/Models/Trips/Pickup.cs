namespace TelteRex.Models.Trips
{
    /// <summary>
    /// Where a trip starts, as the trip API sends it.
    /// </summary>
    public class Pickup
    {
        public string street { get; set; }
        public string city { get; set; }
        public string description { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    /// <summary>
    /// Where a trip ends, as the trip API sends it.
    /// </summary>
    public class Dropoff
    {
        public string street { get; set; }
        public string city { get; set; }
        public string description { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
