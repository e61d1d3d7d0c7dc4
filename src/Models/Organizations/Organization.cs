using System.Collections.Generic;
using TelteRex.Models.Users;

namespace TelteRex.Models.Organizations
{
    /// <summary>
    /// The organization that a traveller is administered under, with the users who may see it.
    /// </summary>
    public class Organization
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<User> users { get; set; }
    }
}
