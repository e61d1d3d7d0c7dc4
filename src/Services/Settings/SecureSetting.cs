/*
 * Keeps one string value under a key in SecureStorage, falls back to Preferences when secure
 * storage throws, and caches the value in memory after the first read or write. Keys containing
 * "no_user" never touch storage: Get returns the default and Set does nothing.
 */
using TelteRex.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelteRex.Services.Settings
{
  public partial interface ISecureSetting
    {
    }

    public class SecureSetting : ISecureSetting
    {
        private readonly string _key;
        private readonly string _defaultValue;


        private string _cachedValue;


        public SecureSetting(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;

            // Only a null or empty default is allowed, so HasValue can treat an empty result as
            // nothing stored.
            if (!string.IsNullOrEmpty(_defaultValue))
            {
                throw new Exception("HasValue currently only supports defaultValue that is null or empty");
            }
        }

        public async Task<string> Get()
        {
            if (_key.Contains("no_user"))
            {
                return _defaultValue;
            }

            try
            {
                // Looks in the cache first, then SecureStorage, then Preferences, then the
                // default; a found value is cached, so later reads skip storage until Remove.
                return _cachedValue ?? (_cachedValue = await SecureStorage.GetAsync(_key).Caf() ?? Preferences.Get(_key, _defaultValue));
            }
            catch (Exception)
            {
                return Preferences.Get(_key, _defaultValue);
            }
        }
        public async Task Set(string value)
        {
            if (_key.Contains("no_user"))
            {
                return;
            }

            try
            {
                value ??= string.Empty;

                _cachedValue = value;

                await SecureStorage.SetAsync(_key, value).Caf();
                if (Preferences.ContainsKey(_key))
                {
                    Preferences.Remove(_key);
                }

            }
            catch (Exception)
            {
                // If secure storage fails, the value goes to Preferences instead; the cache
                // already holds it.
                Preferences.Set(_key, value);
            }

            return;
        }

        public async Task<bool> HasValue()
        {
            return !string.IsNullOrEmpty(await Get().ConfigureAwait(false));
        }

        public void Remove()
        {
            _cachedValue = null;
            SecureStorage.Remove(_key);
            Preferences.Remove(_key);
        }
    }
}
