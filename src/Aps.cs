/*
 * Plain data holders with no behavior, nested three levels: an Aps carries text fields and an
 * Event, whose Data holds trip fields such as ids, times, vehicle and traveler details and a
 * TripState.
 */
using TelteRex.Models.Trips;
using System;

namespace TelteRex.Models.Notifications
{
public class Aps
    {
        public string alert { get; set; }
        public string message { get; set; }
        public string title { get; set; }
        public Event _event { get; set; }
    }

    public class Event
    {
        public string name { get; set; }
        public Data data { get; set; }
    }

    public class Data
    {
        public int id { get; set; }
        /// <summary>
        /// Typed as object, like the other object properties here, so it accepts any value and
        /// readers must cast it.
        /// </summary>
        public object SamtransId { get; set; }
        public object Pickup { get; set; }
        public object DropOff { get; set; }
        /// <summary>
        /// When unset, DateTime properties stay DateTime.MinValue and int properties stay zero.
        /// </summary>
        public DateTime Time { get; set; }
        public bool IsCancelled { get; set; }
        public object RegistrationNumber { get; set; }
        public int VehicleId { get; set; }
        public int travelerId { get; set; }
        public DateTime PickupDateTime { get; set; }
        public DateTime DropOffDateTime { get; set; }
        public object SamtransVehicleId { get; set; }
        public object VehicleTypeName { get; set; }
        public int VehicleTypeId { get; set; }
        public string TravelerGivenName { get; set; }
        public object TravelerSurname { get; set; }
        public TripState currentState { get; set; }
    }

}
