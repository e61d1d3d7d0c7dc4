/*
 * Two JSON shapes of a vehicle position for System.Text.Json, each with an id, coordinates as
 * double, a source string and a DateTimeOffset timestamp. NorvaniaVehiclePosition maps PascalCase
 * JSON names, and PositionResponse maps lowercase names.
 */
using System;
using System.Text.Json.Serialization;
namespace TelteRex.Models.Positions
{
    public class NorvaniaVehiclePosition
    {
        public NorvaniaVehiclePosition() { }
        [JsonPropertyName("Id")]
        public string Id { get; set; }

        [JsonPropertyName("Latitude")]
        public double Latitude { get; set; }

        [JsonPropertyName("Longitude")]
        public double Longitude { get; set; }

        [JsonPropertyName("Source")]
        public string Source { get; set; }

        [JsonPropertyName("Timestamp")]
        public DateTimeOffset Timestamp { get; set; }

    }

    public class PositionResponse
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("lat")]
        public double Lat { get; set; }

        /// <summary>
        /// The JSON key is "lon", while the property is named Lon and the other class uses
        /// Longitude.
        /// </summary>
        [JsonPropertyName("lon")]
        public double Lon { get; set; }

        [JsonPropertyName("source")]
        public string Source { get; set; }

        [JsonPropertyName("timestamp")]
        public DateTimeOffset Timestamp { get; set; }
    }


}
