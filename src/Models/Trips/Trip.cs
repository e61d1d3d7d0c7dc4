using TelteRex.Events;
using TelteRex.Models.Drivers;
using TelteRex.Models.States;
using TelteRex.Models.Vehicles;
using TelteRex.ViewModels;
using System;
using System.Text.Json.Serialization;

namespace TelteRex.Models.Trips
{
    public class Extraservice
    {
        public string samtransId { get; set; }
        public string description { get; set; }
    }

    public class Travelerinfo
    {
        public string samtransId { get; set; }
        public string additionalInformation { get; set; }
    }

    /// <summary>
    /// The JsonPropertyName attributes map PascalCase JSON names onto these lower-case properties,
    /// but this only applies with System.Text.Json, not Newtonsoft.
    /// </summary>
    public class TripState
    {
        [JsonPropertyName("Id")]
        public int id { get; set; }

        [JsonPropertyName("UpdatedByUser")]
        public string updatedByUser { get; set; }

        [JsonPropertyName("UpdatedByUserRole")]
        public string updatedByUserRole { get; set; }

        [JsonPropertyName("StateDescription")]
        public string stateDescription { get; set; }

        /// <summary>
        /// Nullable, so a missing Updated value reads as null rather than as a default date.
        /// </summary>
        [JsonPropertyName("Updated")]
        public DateTimeOffset? updated { get; set; }
    }
}
