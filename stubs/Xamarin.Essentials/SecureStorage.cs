// Stand-in for Xamarin.Essentials SecureStorage: the phone's keychain or keystore. Values are kept
// in their own map of the device storage file (see DeviceStorage); nothing is encrypted.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        // A missing key gives null.
        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(DeviceStorage.Get(DeviceStorage.Store.SecureStorage, key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            DeviceStorage.Set(DeviceStorage.Store.SecureStorage, key, value);
            return Task.CompletedTask;
        }

        // Returns whether the key was there.
        public static bool Remove(string key)
        {
            return DeviceStorage.Remove(DeviceStorage.Store.SecureStorage, key);
        }

        public static void RemoveAll()
        {
            DeviceStorage.Clear(DeviceStorage.Store.SecureStorage);
        }
    }
}
