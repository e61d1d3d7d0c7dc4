using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelteRex.Helpers
{
    /// <summary>
    /// The app's string store on the device: travellers, tokens, test settings. A missing key
    /// reads as null.
    /// </summary>
    public static class Storage
    {
        public static async Task StoreData(string key, string value)
        {
            await SecureStorage.SetAsync(key, value).Caf();
        }

        public static async Task<string> GetData(string key)
        {
            return await SecureStorage.GetAsync(key).Caf();
        }

        public static void ClearStorage()
        {
            SecureStorage.RemoveAll();
        }
    }
}
