/*
 * Compact trip record in TelteRex.Models with pickup, drop-off, time, cancellation flag and
 * vehicle id. Here registrationNumber is an untyped object, unlike the string in
 * Models.Trips.Trip.
 */
using TelteRex.Models.Drivers;
using TelteRex.Models.Trips;
using TelteRex.ViewModels;
using System;
using System.Text.Json.Serialization;

namespace TelteRex.Models
{
    public class Trip
    {
        public int id { get; set; }
        public string samtransId { get; set; }
        public Pickup pickup { get; set; }
        public Dropoff dropOff { get; set; }
        public DateTime time { get; set; }
        public bool isCancelled { get; set; }
        public object registrationNumber { get; set; }
        public int vehicleId { get; set; }
    }
}
