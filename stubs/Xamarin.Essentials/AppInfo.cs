// Stand-in for Xamarin.Essentials AppInfo: the app's name and version as the phone reports them.
// The name comes from TELTEREX_APP_NAME (default "VeldeBex"; a name containing "Test" marks a test
// build), the versions from the loaded TelteRex assembly, or the version from TELTEREX_APP_VERSION
// (such as "2.0.0") when it is set.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private const string AppNameVariable = "TELTEREX_APP_NAME";
        private const string DefaultAppName = "VeldeBex";
        private const string AppAssemblyName = "TelteRex";
        private const string AppVersionVariable = "TELTEREX_APP_VERSION";

        public static string Name
        {
            get
            {
                var name = Environment.GetEnvironmentVariable(AppNameVariable);
                return string.IsNullOrEmpty(name) ? DefaultAppName : name;
            }
        }

        // The TelteRex assembly version as "major.minor.build", or TELTEREX_APP_VERSION.
        public static string VersionString => Version.ToString();

        public static Version Version
        {
            get
            {
                var installed = Environment.GetEnvironmentVariable(AppVersionVariable);
                if (!string.IsNullOrEmpty(installed))
                {
                    return System.Version.Parse(installed);
                }
                var version = AppAssemblyVersion();
                return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
            }
        }

        // The build number is the fourth part (revision) of the TelteRex assembly version.
        public static string BuildString => Math.Max(AppAssemblyVersion().Revision, 0).ToString();

        private static Version AppAssemblyVersion()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == AppAssemblyName);
            if (assembly == null)
            {
                try
                {
                    assembly = Assembly.Load(AppAssemblyName);
                }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                {
                    throw new InvalidOperationException($"AppInfo reads its versions from the {AppAssemblyName} assembly, which could not be loaded.", e);
                }
            }
            return assembly.GetName().Version;
        }
    }
}
