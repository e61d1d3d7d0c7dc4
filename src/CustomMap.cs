using System.Collections.Generic;
using TelteRex.Models.Cars;
using Xamarin.Forms.Maps;

namespace TelteRex
{
    /// <summary>
    /// The live car map; CustomPins holds the same car, pickup and drop-off pins as Pins.
    /// </summary>
    public class CustomMap : Map
    {
        public List<CustomPin> CustomPins { get; set; }
    }
}
