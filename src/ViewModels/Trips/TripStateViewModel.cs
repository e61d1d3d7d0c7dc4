/*
 * Holds no state; TripViewModel uses it as its TripState property type.
 */
namespace TelteRex.ViewModels.Trips
{
    public class TripStateViewModel
    {
        public TripStateViewModel()
        {

        }
    }
}
