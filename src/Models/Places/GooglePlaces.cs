/*
 * Plain data classes for a place's geometry, viewport corners, opening status and plus code, with
 * their lowercase snake_case property names kept as they stand.
 */
namespace TelteRex.Models.Places
{
    public class Geometry
    {
        public Location location { get; set; }
        public Viewport viewport { get; set; }
    }

    public class Location
    {
        /// <summary>
        /// Coordinates are float, so they keep only about seven significant digits; finer decimals
        /// are rounded when stored.
        /// </summary>
        public float lat { get; set; }
        public float lng { get; set; }
    }

    /// <summary>
    /// A viewport is given by two corner classes, Northeast and Southwest, which have the same
    /// lat/lng shape but are separate types.
    /// </summary>
    public class Viewport
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Northeast
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Southwest
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Opening_Hours
    {
        public bool open_now { get; set; }
    }

    public class Plus_Code
    {
        public string compound_code { get; set; }
        public string global_code { get; set; }
    }

}
