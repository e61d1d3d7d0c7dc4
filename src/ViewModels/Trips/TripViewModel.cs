/*
 * Groups two TripDetailViewModel properties and one TripStateViewModel property. Each setter
 * stores the value and raises PropertyChanged without an equality check, so assigning the same
 * instance again still notifies.
 */
namespace TelteRex.ViewModels.Trips
{
    public class TripViewModel : BaseViewModel
    {

        /// <summary>
        /// Any TripDetailViewModel assigned here has already subscribed to theme changes and
        /// resolved ITripService in its own constructor.
        /// </summary>
        private TripDetailViewModel _dropOfDetail;
        private TripDetailViewModel _pickUpDetail;
        private TripStateViewModel _tripState;
        public TripDetailViewModel DropOfDetail
        {
            get
            {
                return _dropOfDetail;
            }
            set
            {
                _dropOfDetail = value;
                OnPropertyChanged(nameof(DropOfDetail));
            }
        }

        public TripDetailViewModel PickUpDetail
        {
            get
            {
                return _pickUpDetail;
            }
            set
            {
                _pickUpDetail = value;
                OnPropertyChanged(nameof(PickUpDetail));
            }
        }

        public TripStateViewModel TripState
        {
            get
            {
                return _tripState;
            }
            set
            {
                _tripState = value;
                OnPropertyChanged(nameof(TripState));

            }
        }


    }
}
