using System;

namespace TelteRex.Models.Positions
{
    /// <summary>
    /// A vehicle's live position, handed on to the maps.
    /// </summary>
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs()
        {
        }

        public PositionEventArgs(NorvaniaVehiclePosition position)
        {
            Id = position.Id;
            Latitude = position.Latitude;
            Longitude = position.Longitude;
        }

        public string Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
