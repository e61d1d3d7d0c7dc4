// Sign-in stand-in for MSAL / Azure AD B2C: the accounts kept on the device, a JSON list under
// one Preferences key, so a silent sign-in works on the next start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Microsoft.Identity.Client
{
    internal sealed class StoredAccount
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("oid")]
        public string ObjectId { get; set; }
    }

    internal static class AccountStore
    {
        private const string Key = "msal.accounts";

        private static readonly object _lock = new object();

        public static List<StoredAccount> Load()
        {
            lock (_lock)
            {
                try
                {
                    return JsonConvert.DeserializeObject<List<StoredAccount>>(Preferences.Get(Key, "[]"))
                        ?? new List<StoredAccount>();
                }
                catch (JsonException)
                {
                    // An unreadable list is an empty one; the next sign-in writes it anew.
                    return new List<StoredAccount>();
                }
            }
        }

        public static StoredAccount Find(string username)
        {
            return Load().FirstOrDefault(stored => SameUser(stored.Username, username));
        }

        // Stores the account, replacing an earlier one with the same e-mail.
        public static StoredAccount Save(string email, string name)
        {
            lock (_lock)
            {
                var accounts = Load();
                accounts.RemoveAll(stored => SameUser(stored.Username, email));
                var account = new StoredAccount { Username = email, Name = name, ObjectId = ObjectIdOf(email) };
                accounts.Add(account);
                Preferences.Set(Key, JsonConvert.SerializeObject(accounts));
                return account;
            }
        }

        public static void Remove(string username)
        {
            lock (_lock)
            {
                var accounts = Load();
                accounts.RemoveAll(stored => SameUser(stored.Username, username));
                if (accounts.Count == 0)
                {
                    Preferences.Remove(Key);
                }
                else
                {
                    Preferences.Set(Key, JsonConvert.SerializeObject(accounts));
                }
            }
        }

        // The same e-mail always gets the same object id: a GUID made from the MD5 of its lower case.
        private static string ObjectIdOf(string email)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
                return new Guid(hash).ToString();
            }
        }

        private static bool SameUser(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
