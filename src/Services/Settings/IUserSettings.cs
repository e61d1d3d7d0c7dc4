/*
 * Secure string settings with async get, set and presence checks; user settings expose a token and
 * its expiry.
 */
using System.Threading.Tasks;

namespace TelteRex.Services.Settings
{
    public partial interface ISecureSetting
    {
        /// <summary>
        /// Remove is synchronous, unlike the other members.
        /// </summary>
        void Remove();

        Task<bool> HasValue();

        Task<string> Get();

        Task Set(string value);
    }

    public partial interface IUserSettings
    {
        ISecureSetting ApiToken { get; }
        ISecureSetting TokenExpires { get; }
        void Initialize();
    }
}
