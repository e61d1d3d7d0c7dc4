/*
 * A bindable wrapper for a Traveler. It copies the traveler's fields into change-notifying
 * properties and derives display colors from ShowTrips. The constructor fixes the text color and
 * picks the body color from ShowTrips. Changing ShowTrips later does not update BodyColor until
 * SetColors is called.
 */
using TelteRex.Models.Travelers;

namespace TelteRex.ViewModels
{
    public class TravelerViewModel : BaseViewModel
    {
        public TravelerViewModel()
        {

        }

        /// <summary>
        /// A null traveler throws on the first field read.
        /// </summary>
        public TravelerViewModel(Traveler traveler)
        {
            this._givenName = traveler.givenName;
            this._surname = traveler.surname;
            this._id = traveler.id;
            this._friendlyName = traveler.friendlyName;
            this._travelerOrganizationId = traveler.travelerOrganizationId;
            this._showTrips = traveler.showTrips;
            _textColor = "#24465E";
            // Travelers with ShowTrips true get the blue body color, and the others get the grey
            // one.
            if (_showTrips)
            {
                this._bodyColor = "#DFF0FF";
            }
            else
            {
                this._bodyColor = "#EFEFEF";
            }

          
        }
        string _givenName;
        string _surname;
        int _id;
        /// <summary>
        /// This public field is also exposed through TravelerOrganizationId. Writing the field
        /// directly raises no PropertyChanged.
        /// </summary>
        public int _travelerOrganizationId;
        string _friendlyName;
        bool _showTrips;
        string _bodyColor;
        string _textColor;

        public string GivenName
        {
            get => _givenName;
            set => SetProperty(ref _givenName, value);
        }

        public string SurName
        {
            get => _surname;
            set => SetProperty(ref _surname, value);
        }
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public int TravelerOrganizationId
        {
            get => _travelerOrganizationId;
            set => SetProperty(ref _travelerOrganizationId, value);
        }

        public string FriendlyName
        {
            get => _friendlyName;
            set => SetProperty(ref _friendlyName, value);
        }

        public bool ShowTrips
        {
            get => _showTrips;
            set => SetProperty(ref _showTrips, value);
        }

        public string BodyColor
        {
            get => _bodyColor;
            set => SetProperty(ref _bodyColor, value);
        }

        public string TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }

        /// <summary>
        /// Recomputes BodyColor from the current ShowTrips through the property setter, so bound
        /// views are notified.
        /// </summary>
        public void SetColors()
        {
            if (_showTrips)
            {
                BodyColor = "#DFF0FF";
             
            }
            else
            {
                BodyColor = "#EFEFEF";

            }
        }

        /// <summary>
        /// Computed on each read from FriendlyName. It raises no change notification of its own
        /// when FriendlyName changes.
        /// </summary>
        public string AccessName => "Tryck för att hantera , " + FriendlyName;
    }
}
