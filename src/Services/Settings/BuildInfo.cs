using Xamarin.Essentials;

namespace TelteRex.Services.Settings
{
    // Static information about from when exe was built. 
    public static class BuildInfo
    {
        // Name suffix that distinguishes local runs from release devices. 
        private const string AppNameDevSuffix = "Test";

        // Note: When Azure DevOps is pre-processing before compile, it will replace environment variables. Cannot be used in run-time. 
        public const string DevOpsTokenPrefix = "#devops{";

        /// <summary>
        /// True for builds whose app name contains "Test", and for local builds where the pipeline
        /// never replaced the name token.
        /// </summary>
        public static bool IsLocalOrTest() => IsTestAppName() || IsLocalRunWithUnreplacedTokens();

        private static bool IsTestAppName() => AppInfo.Name.Contains(AppNameDevSuffix);
        /// <summary>
        /// An app name still starting with the token prefix means pre-processing did not run, which
        /// only happens outside the pipeline.
        /// </summary>
        private static bool IsLocalRunWithUnreplacedTokens() => AppInfo.Name.StartsWith(DevOpsTokenPrefix);
    }
}
