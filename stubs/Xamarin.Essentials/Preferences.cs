// Stand-in for Xamarin.Essentials Preferences: plain string settings kept in the device storage
// file (see DeviceStorage), so a second start of the app finds what the first stored.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        // Stored values are never null (Set with null removes the key), so null means missing.
        public static string Get(string key, string defaultValue)
        {
            return DeviceStorage.Get(DeviceStorage.Store.Preferences, key) ?? defaultValue;
        }

        // Setting null removes the key, so the next Get gives its default.
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                DeviceStorage.Remove(DeviceStorage.Store.Preferences, key);
                return;
            }
            DeviceStorage.Set(DeviceStorage.Store.Preferences, key, value);
        }

        public static bool ContainsKey(string key)
        {
            return DeviceStorage.ContainsKey(DeviceStorage.Store.Preferences, key);
        }

        public static void Remove(string key)
        {
            DeviceStorage.Remove(DeviceStorage.Store.Preferences, key);
        }

        public static void Clear()
        {
            DeviceStorage.Clear(DeviceStorage.Store.Preferences);
        }
    }
}
