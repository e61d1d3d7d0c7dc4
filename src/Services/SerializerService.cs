using Newtonsoft.Json;
using System.Threading.Tasks;

namespace TelteRex.Services
{
    /// <summary>
    /// Newtonsoft on a worker thread. Without settings, Newtonsoft's own defaults apply.
    /// </summary>
    public class SerializerService : ISerializerService
    {
        public Task<TResult> DeserializeObject<TResult>(string json, JsonSerializerSettings jsonSerializerSettings = null)
        {
            return Task.Run(() => JsonConvert.DeserializeObject<TResult>(json, jsonSerializerSettings));
        }

        /// <summary>
        /// Text that is not JSON of the asked type gives (false, default) instead of an exception.
        /// </summary>
        public async Task<(bool isDeserialized, TResult value)> TryDeserializeObject<TResult>(string json, JsonSerializerSettings jsonSerializerSettings = null)
        {
            try
            {
                return (true, await DeserializeObject<TResult>(json, jsonSerializerSettings));
            }
            catch (JsonException)
            {
                return (false, default);
            }
        }

        public Task<string> SerializeObject(object data, JsonSerializerSettings jsonSerializerSettings = null)
        {
            return Task.Run(() => JsonConvert.SerializeObject(data, jsonSerializerSettings));
        }
    }
}
