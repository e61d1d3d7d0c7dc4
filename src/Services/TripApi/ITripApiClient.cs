/*
 * HTTP verb contract for trip API calls, each taking a URI and an endpoint and returning a typed
 * result.
 */
using System.Threading.Tasks;

namespace TelteRex.Services.TripApi
{
    public interface ITripApiClient
    {
        public Task<TResult> GetAsync<TResult>(string uri, string apiEndPoint);

        /// <summary>
        /// Post, put, patch and delete each take an extra data string, delete included.
        /// </summary>
        public Task<TResult> PostAsync<TResult>(string uri, string apiEndPoint, string data);
        public Task<TResult> PutAsync<TResult>(string uri, string apiEndPoint, string data);
        public Task<TResult> PatchAsync<TResult>(string uri, string apiEndPoint, string data);
        public Task<TResult> DeleteAsync<TResult>(string uri, string apiEndPoint, string data);
    }
}
