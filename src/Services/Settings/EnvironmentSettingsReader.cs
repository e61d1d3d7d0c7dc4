/*
 * Loads the app's environment list from an embedded JSON resource and marks one entry as active.
 * ReadResourceFile drops whole-line comments, deserializes the rest and requires a non-empty list.
 * SelectedEnvironment then picks PROD for release builds, while local and test builds take the
 * environment saved in test settings and fall back to FT. Load throws unless both steps succeed.
 */
using TelteRex.Models.Environment;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TelteRex.Helpers;
using TelteRex.Models.Settings;

namespace TelteRex.Services.Settings
{
    public class EnvironmentSettingsReader
    {
        /// <summary>
        /// Only lines that begin with this once trimmed are dropped as comments.
        /// </summary>
        private const string SettingsFileCommentPrefix = "//";

        public static EnvironmentSettings Load()
        {
            var settings = ReadResourceFile("TelteRex.Resources.EnvironmentSettings.main.json");
            settings.SetEnviroment(SelectedEnvironment(settings));
            return settings;
        }

        private static EnvironmentSettings ReadResourceFile(string settingsResourceName)
        {
            try
            {
                var assembly = typeof(EnvironmentSettings).GetTypeInfo().Assembly;

                var resultBuilder = new StringBuilder();
                using (Stream stream = assembly.GetManifestResourceStream(settingsResourceName))
                {
                    if (stream == null)
                    {
                        throw new Exception($"Could not find resource file {settingsResourceName}");
                    }
                    using StreamReader reader = new StreamReader(stream);

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (!line.StartsWith(SettingsFileCommentPrefix)) // ignore lines with comment
                        {
                            // Kept lines are joined with no separator, so the JSON must not rely
                            // on line breaks.
                            resultBuilder.Append(line);
                        }
                    }

                    var environmentSettings = JsonConvert.DeserializeObject<EnvironmentSettings>(resultBuilder.ToString(), SerializerSettings());

                    if (environmentSettings == null)
                    {
                        throw new Exception("DeserializeObject returned null");
                    }

                    // A null list fails here too, because Any throws on null and the catch below
                    // wraps that exception.
                    if (!environmentSettings.Environments.Any())
                    {
                        throw new Exception("Empty environment list");
                    }

                    return environmentSettings;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing resource, is rethrown with the resource name,
                // and the cause is kept as the inner exception.
                throw new Exception($"Failed to read/deserialize {nameof(EnvironmentSettings)} from {settingsResourceName}", e);
            }
        }

        private static JsonSerializerSettings SerializerSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new StringEnumConverter() }
            };
        }

        private static Models.Environment.Environment SelectedEnvironment(EnvironmentSettings envSettings)
        {
            // Release builds always take PROD; First throws if the list has no PROD entry, and
            // that exception is not wrapped the way read failures are.
            if (!BuildInfo.IsLocalOrTest())
            {
                return envSettings.Environments.First(env => env.Id == "PROD");
            }

            string defaultEnviroment = "FT";
            string currentEnvironment = GetUserSettingsCurrentEnviroment();
            string loadEnviroment = currentEnvironment ?? defaultEnviroment;

            // For example, a saved id "ST" that the list lacks falls back to FT, and with no saved
            // setting FT is used directly; if FT is missing too, First throws.
            return envSettings.Environments.FirstOrDefault(env => env.Id == loadEnviroment) ?? envSettings.Environments.First(env => env.Id == defaultEnviroment);
        }

        /// <summary>
        /// Blocks on the async storage read; any failure, including unreadable JSON, yields null,
        /// so the caller uses its default.
        /// </summary>
        private static string GetUserSettingsCurrentEnviroment()
        {
            string currentEnvironment = null;
            try
            {
                var json = Storage.GetData("testsettings").GetAwaiter().GetResult();
                if (json != null)
                {
                    currentEnvironment = JsonConvert.DeserializeObject<TestSettings>(json).CurrentEnvironment;
                }

            }
            catch
            {

            }

            return currentEnvironment;
        }
    }
}
