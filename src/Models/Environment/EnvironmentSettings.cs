using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelteRex.Services.Settings;

namespace TelteRex.Models.Environment
{
    /// <summary>
    /// The environments read from the embedded settings file and the one the app talks to. Nothing
    /// else loads the file, so Instance reads it on first use.
    /// </summary>
    public class EnvironmentSettings
    {
        private static readonly object instanceLock = new object();
        private static EnvironmentSettings _instance;

        public static EnvironmentSettings Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return _instance ??= EnvironmentSettingsReader.Load();
                }
            }
        }

        public List<Environment> Environments { get; set; } = new List<Environment>();

        [JsonIgnore]
        public Environment ActiveEnvironment { get; private set; }

        public void SetEnviroment(Environment environment)
        {
            ActiveEnvironment = environment;
        }

        /// <summary>
        /// Switches to the environment with this id; an id that names no environment leaves the
        /// active one as it is.
        /// </summary>
        public void SetEnviroment(string id)
        {
            var environment = Environments.FirstOrDefault(env => env.Id == id);
            if (environment != null)
            {
                ActiveEnvironment = environment;
            }
        }
    }

    public class Environment
    {
        public string Id { get; set; }
        /// <summary>
        /// Base of the user, organization and trip endpoints; it ends with "/".
        /// </summary>
        public string ApiEndPointAuthorization { get; set; }
        /// <summary>
        /// Host of the notification hub and the push registration, without a trailing "/".
        /// </summary>
        public string ApiEndPointNotification { get; set; }
        public MsalSettings Msal { get; set; }
        public AppcenterSettings Appcenter { get; set; }
    }

    public class MsalSettings
    {
        public string ClientId { get; set; }
        public string IosKeychainSecurityGroup { get; set; }
        public string AuthoritySignin { get; set; }
        public string AuthorityPasswordReset { get; set; }
        public string AuthoritySigninTestMode { get; set; }
        public string[] Scopes { get; set; }
    }

    public class AppcenterSettings
    {
        public string KeyAndroid { get; set; }
        public string KeyIos { get; set; }
    }

    public static class EnvironmentExtensions
    {
        private const string ProdId = "PROD";

        public static bool IsProd(this Environment environment) => environment.Id == ProdId;

        /// <summary>
        /// The ids a tester may choose: every environment in the settings file but production.
        /// </summary>
        public static IEnumerable<string> TestEnviroments =>
            EnvironmentSettings.Instance.Environments.Where(env => !env.IsProd()).Select(env => env.Id);
    }
}
