/*
 * Exposes a User's id, object identifier, display name, sign-in email and organisation ids as
 * bindable properties whose setters notify through SetProperty.
 */
using TelteRex.Models.Users;

namespace TelteRex.ViewModels
{
    public class UserViewModel : BaseViewModel
    {
        int _id;
		string _objectIdentifier;
		string _displayName;
		string _signInEmail;
		int[] _organisationIds;

		public UserViewModel()
        {

        }
		/// <summary>
		/// Copies straight into the fields, so no PropertyChanged fires. A null user throws, and
		/// the organisation id array is shared with the User rather than copied.
		/// </summary>
		public UserViewModel(User user)
        {
			this._id = user.id;
			this._displayName = user.displayName;
			this._objectIdentifier = user.objectIdentifier;
			this._signInEmail = user.signInEmail;
			this._organisationIds = user.organisationIds;
        }

		public int Id
		{
			get { return _id; }
			set { SetProperty(ref _id, value); }
		}

		public string ObjectIdentifier
		{
			get { return _objectIdentifier; }
			set { SetProperty(ref _objectIdentifier, value); }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { SetProperty(ref _displayName, value); }
		}

		public string SignInEmail
		{
			get { return _signInEmail; }
			set { SetProperty(ref _signInEmail, value); }
		}

		public int[] OrganisationIds
		{
			get { return _organisationIds; }
			set { SetProperty(ref _organisationIds, value); }
		}
	}
}
