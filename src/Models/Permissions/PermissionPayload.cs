using System.Collections.Generic;

namespace TelteRex.Models.Permissions
{
    /// <summary>
    /// One permission that a user can hold in an organization, such as "Se resor".
    /// </summary>
    public class PermissionPayload
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// The permissions given to a user in one organization.
    /// </summary>
    public class PermissionPayloadSend
    {
        public int OrganizationId { get; set; }
        public int userId { get; set; }
        public List<int> permissionIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// The signed-in user's permissions, one entry for each organization.
    /// </summary>
    public class PermissionOrganization
    {
        public int userId { get; set; }
        public List<PermissionPayloadSend> organizations { get; set; } = new List<PermissionPayloadSend>();
    }
}
