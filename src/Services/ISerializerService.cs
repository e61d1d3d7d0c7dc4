/*
 * Asynchronous contract over Newtonsoft JSON; each method takes optional serializer settings, and
 * the try variant returns a success flag alongside the value.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace TelteRex.Services
{
    public interface ISerializerService
    {
        Task<TResult> DeserializeObject<TResult>(string json, JsonSerializerSettings jsonSerializerSettings = null);

        Task<(bool isDeserialized, TResult value)> TryDeserializeObject<TResult>(string json, JsonSerializerSettings jsonSerializerSettings = null);

        Task<string> SerializeObject(object data, JsonSerializerSettings jsonSerializerSettings = null);
    }
}
