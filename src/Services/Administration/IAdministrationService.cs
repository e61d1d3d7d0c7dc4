/*
 * Administration API contract for organizations, users and permissions; every call takes the
 * access token as its first argument and returns a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelteRex.Models.Organizations;
using TelteRex.Models.Permissions;
using TelteRex.Models.Users;

namespace TelteRex.Services.Administration
{
    public interface IAdministrationService
    {
        Task<Organization> GetOrganizationAsync(string token, int travelerOrganizationId);
        Task<User> GetUserAsync(string token, string email);
        Task<List<PermissionPayload>> getPermissionsAsync(string token);
        /// <summary>
        /// Adding a user sends the permissions separately from the user payload and returns a user
        /// payload.
        /// </summary>
        Task<UserPayloadAdd> AddUserAsync(string token, UserPayloadAdd user, PermissionPayloadSend permissons);
        Task<PermissionOrganization> GetPermissionOrganizationAsync(string token);
        /// <summary>
        /// Removing a user and resetting a phone return plain strings, not models.
        /// </summary>
        Task<string> RemoveUserAsync(string token, int userId, int organizationId);
        /// <summary>
        /// Updating takes only the user payload, with no permissions argument.
        /// </summary>
        Task<UserPayloadAdd> UpdateUserAsync(string token, UserPayloadAdd user);
        Task<string> ResetUserPhoneAsync(string token, int userId);
    }
}
