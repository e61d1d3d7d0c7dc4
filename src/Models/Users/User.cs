/*
 * User models for the administration calls: a user with its traveler and trips, the id and info
 * returned after adding a user, and the payload sent to add or update one.
 */
using TelteRex.ViewModels;

namespace TelteRex.Models.Users
{
    using Trip = TelteRex.Models.Trips.Trip;

    public class User
    {
        public int id { get; set; }
        public string objectIdentifier { get; set; }
        public string displayName { get; set; }
        public string signInEmail { get; set; }
        public int[] organisationIds { get; set; }
        public Travelers.Traveler travler { get; set; }
        public Trip[] trips { get; set; }

        
        
    }
    public class UserAddReturn
    {
       public int id { get; set; }
       public string info { get; set; }
        
    }
    public class UserPayloadAdd
    {
        public UserPayloadAdd()
        {
            
        }

        /// <summary>
        /// Copies Id, DisplayName and SignInEmail from the view model into the payload fields.
        /// </summary>
        public UserPayloadAdd(UserViewModel usermodel)
        {
            this.userId = usermodel.Id;
            this.displayName = usermodel.DisplayName;
            this.signInEmail = usermodel.SignInEmail;
        }

        public int userId { get; set; }
        public string displayName { get; set; }
        public string signInEmail { get; set; }
    }
}
