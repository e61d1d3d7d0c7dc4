/*
 * An empty class whose only member is a parameterless constructor.
 */
namespace TelteRex.ViewModels.Trips
{
    public class TripDetalViewModel
    {
        public TripDetalViewModel()
        {

        }
    }
}
