// Stand-in for Xamarin.Essentials DeviceInfo: the phone's platform and OS version, from the
// environment variables TELTEREX_PLATFORM ("Android", the default, or "iOS") and
// TELTEREX_OS_VERSION (default "13.0").
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        private const string PlatformVariable = "TELTEREX_PLATFORM";
        private const string OsVersionVariable = "TELTEREX_OS_VERSION";
        private const string DefaultOsVersion = "13.0";

        public static DevicePlatform Platform
        {
            get
            {
                var name = Environment.GetEnvironmentVariable(PlatformVariable);
                if (string.IsNullOrEmpty(name) || string.Equals(name, DevicePlatform.Android.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return DevicePlatform.Android;
                }
                if (string.Equals(name, DevicePlatform.iOS.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return DevicePlatform.iOS;
                }
                throw new NotSupportedException($"{PlatformVariable} is \"{name}\"; the phone stand-in knows only Android and iOS.");
            }
        }

        public static string VersionString
        {
            get
            {
                var version = Environment.GetEnvironmentVariable(OsVersionVariable);
                return string.IsNullOrEmpty(version) ? DefaultOsVersion : version;
            }
        }

        // A version of one number, such as "13", counts as "13.0".
        public static Version Version
        {
            get
            {
                var text = VersionString;
                if (!text.Contains("."))
                {
                    text += ".0";
                }
                // A version that does not parse throws a FormatException in this stub.
                // Xamarin.Essentials does not throw here and gives version 0.0 instead.
                if (!Version.TryParse(text, out var version))
                {
                    throw new FormatException($"{OsVersionVariable} is \"{VersionString}\", which is not a version such as 13.0.");
                }
                return version;
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
