/*
 * Calls the authorization API for organizations, users and permissions. Each method builds a URL
 * from the active environment's ApiEndPointAuthorization and serializes a body with Newtonsoft
 * where one is needed. It then sends the request through RequestProvider.Instance with the
 * caller's token. AddUserAsync chains two calls: it posts the user, takes the returned id, then
 * posts permissions for that id. Every method catches an exception and rethrows it, so callers see
 * each failure.
 */
using TelteRex.Models.Environment;
using TelteRex.Models.Organizations;
using TelteRex.Models.Permissions;
using TelteRex.Models.Users;
using TelteRex.Services.RequestProvider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TelteRex.Services.Administration
{
    public class AdministrationService : IAdministrationService
    {
        private readonly IRequestProvider _requestProvider;
        /// <summary>
        /// Path segments appended to the base address to form the endpoints.
        /// </summary>
        const string OrganizationBase = "organizations";
        const string UserBase = "users";

        const string Permission = "permissions";

        public async Task<Organization> GetOrganizationAsync(string token, int travelerOrganizationId)
        {
            try
            {
                // UriBuilder keeps the base's scheme, host and path, and appending to Path adds
                // the segment directly. The base path must therefore end with a slash: for
                // example, "/api/" plus "organizations/7" gives "/api/organizations/7".
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += string.Format("{0}/{1}", OrganizationBase, travelerOrganizationId);

                var uri = builder.ToString();

                return await RequestProvider.RequestProvider.Instance.GetAsync<Organization>(uri, token);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Looks a user up by email through a query string after escaping the address with
        /// CommonHelper.EscapeEmail. It returns the user only when exactly one match comes back;
        /// zero matches, several matches or a null list give null.
        /// </summary>
        public async Task<User> GetUserAsync(string token, string email)
        {
            try
            {
                var tempEmail = Helpers.CommonHelper.EscapeEmail(email);

                // This URL is built by string concatenation instead of UriBuilder, so the base
                // address must end with a slash here as well.
                var url = EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization + "users?email=" + tempEmail;

                List<User> users = await RequestProvider.RequestProvider.Instance.GetAsync<List<User>>(url, token);

                if (users != null && users.Count == 1)
                {
                    // The loop returns on its first pass, which is the single element.
                    foreach (User user in users)
                    {
                        return user;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// GETs the permission list from organizations/permissions, the same path that
        /// AddPermissionsForUser posts to.
        /// </summary>
        public async Task<List<PermissionPayload>> getPermissionsAsync(string token)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += "organizations/permissions";

                var uri = builder.ToString();

                return await RequestProvider.RequestProvider.Instance.GetAsync<List<PermissionPayload>>(uri, token);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Posts the user to users/organization/{OrganizationId}, then writes the returned id into
        /// both permissons and user before posting the permissions. This way the permission request
        /// refers to the newly created user. Example: a reply with id 42 sets both userId fields to
        /// 42. If the permission post fails, the user has already been created. A null reply makes
        /// result.id throw.
        /// </summary>
        public async System.Threading.Tasks.Task<UserPayloadAdd> AddUserAsync(string token, UserPayloadAdd user, PermissionPayloadSend permissons)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += string.Format("{0}/organization/{1}", UserBase, permissons.OrganizationId);

                var uri = builder.ToString();

                //Build the SerializeObject
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // NullValueHandling.Ignore leaves null properties out of the JSON, so unset fields
                // are omitted rather than sent as null.
                var arg = JsonConvert.SerializeObject(user, Formatting.None, settings);

                UserAddReturn result = await RequestProvider.RequestProvider.Instance.PostAsync<UserAddReturn>(uri, arg, token);

                permissons.userId = result.id;
                user.userId = result.id;

                await AddPermissionsForUser(token, permissons);
                // Returns the same object that was passed in, now carrying the new id.
                return user;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Posts the permissions as JSON with nulls omitted and returns the reply as a string.
        /// </summary>
        public async Task<string> AddPermissionsForUser(string token, PermissionPayloadSend permissions)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += "organizations/permissions";

                var uri = builder.ToString();

                //Build the SerializeObject
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                var arg = JsonConvert.SerializeObject(permissions, Formatting.None, settings);

                return await RequestProvider.RequestProvider.Instance.PostAsync<string>(uri, arg, token);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// GETs users/permissions with the caller's token and parses the reply as a
        /// PermissionOrganization.
        /// </summary>
        public async Task<PermissionOrganization> GetPermissionOrganizationAsync(string token)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += "users/permissions";

                var uri = builder.ToString();

                return await RequestProvider.RequestProvider.Instance.GetAsync<PermissionOrganization>(uri, token);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends a DELETE with an empty body to users/{userId}/organizations/{organizationId}. For
        /// example, userId 5 and organizationId 9 give the path users/5/organizations/9.
        /// </summary>
        public async Task<string> RemoveUserAsync(string token, int userId, int organizationId)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);

                builder.Path += string.Format("{0}/{1}/{2}/{3}", UserBase, userId, OrganizationBase, organizationId);

                var uri = builder.ToString();

                var result = await RequestProvider.RequestProvider.Instance.DeleteAsync<string>(uri, "", token);

                // A null reply becomes an empty string, so callers always receive a string.
                if (result == null)
                {
                    return "";
                }
                return result;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// PUTs the user to users/{userId} with nulls omitted and returns the server's reply parsed
        /// as a UserPayloadAdd, not the object that was passed in.
        /// </summary>
        public async Task<UserPayloadAdd> UpdateUserAsync(string token, UserPayloadAdd user)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);
                builder.Path += string.Format("{0}/{1}", UserBase, user.userId);

                var uri = builder.ToString();

                //Build the SerializeObject
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                var arg = JsonConvert.SerializeObject(user, Formatting.None, settings);

                return await RequestProvider.RequestProvider.Instance.PutAsync<UserPayloadAdd>(uri, arg, token);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends a DELETE to ResetPhoneNumber. A null result becomes an empty string.
        /// </summary>
        public async Task<string> ResetUserPhoneAsync(string token, int userId)
        {
            try
            {
                var builder = new UriBuilder(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization);

                // Example: userId 12 gives the path users/12/ResetPhoneNumber under the base
                // address.
                builder.Path += string.Format("{0}/{1}/ResetPhoneNumber", UserBase, userId);

                var uri = builder.ToString();

                var result = await RequestProvider.RequestProvider.Instance.DeleteAsync<string>(uri, "", token);

                if (result == null)
                {
                    return "";
                }
                return result;

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
