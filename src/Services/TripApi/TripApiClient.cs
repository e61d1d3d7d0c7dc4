using TelteRex.Exceptions;
using TelteRex.Models;
using TelteRex.Services.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TelteRex.Services.TripApi
{
    /// <summary>
    /// Calls the trip API as the signed-in user: each request carries the stored api token as a
    /// bearer token. An answer that is not a success becomes a TripserviceApiException with the
    /// error body the server sent.
    /// </summary>
    public class TripApiClient : ITripApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly IUserSettings _userSettings;
        private readonly ISerializerService _serializerService;
        private readonly JsonSerializerSettings _serializerSettings;

        public TripApiClient(HttpClient httpClient, IUserSettings userSettings, ISerializerService serializerService)
        {
            _httpClient = httpClient;
            _userSettings = userSettings;
            _serializerService = serializerService;
            // The same reading as RequestProvider: dates in local time, so they compare with
            // DateTime.Now.
            _serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                NullValueHandling = NullValueHandling.Ignore,
            };
            _serializerSettings.Converters.Add(new StringEnumConverter());
        }

        public Task<TResult> GetAsync<TResult>(string uri, string apiEndPoint)
        {
            return SendAsync<TResult>(HttpMethod.Get, uri, apiEndPoint, null);
        }

        public Task<TResult> PostAsync<TResult>(string uri, string apiEndPoint, string data)
        {
            return SendAsync<TResult>(HttpMethod.Post, uri, apiEndPoint, data);
        }

        public Task<TResult> PutAsync<TResult>(string uri, string apiEndPoint, string data)
        {
            return SendAsync<TResult>(HttpMethod.Put, uri, apiEndPoint, data);
        }

        public Task<TResult> PatchAsync<TResult>(string uri, string apiEndPoint, string data)
        {
            return SendAsync<TResult>(new HttpMethod("PATCH"), uri, apiEndPoint, data);
        }

        public Task<TResult> DeleteAsync<TResult>(string uri, string apiEndPoint, string data)
        {
            return SendAsync<TResult>(HttpMethod.Delete, uri, apiEndPoint, data);
        }

        /// <summary>
        /// uri is the API's base, ending in "/"; apiEndPoint is the path and query under it. A null
        /// or empty data sends no body.
        /// </summary>
        private async Task<TResult> SendAsync<TResult>(HttpMethod method, string uri, string apiEndPoint, string data)
        {
            using (var request = new HttpRequestMessage(method, new Uri(new Uri(uri), apiEndPoint)))
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var token = await _userSettings.ApiToken.Get();
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                if (!string.IsNullOrEmpty(data))
                {
                    request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                }

                using (var response = await _httpClient.SendAsync(request))
                {
                    var body = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new TripserviceApiException(await ErrorResponseOf(response, body));
                    }
                    if (string.IsNullOrEmpty(body))
                    {
                        return default;
                    }
                    return await _serializerService.DeserializeObject<TResult>(body, _serializerSettings);
                }
            }
        }

        /// <summary>
        /// The server's error body; when it sent none, the status stands in for it, so callers can
        /// always read ErrorResponse.ErrorMessage.
        /// </summary>
        private async Task<ErrorResponse> ErrorResponseOf(HttpResponseMessage response, string body)
        {
            if (!string.IsNullOrEmpty(body))
            {
                var (isDeserialized, error) = await _serializerService.TryDeserializeObject<ErrorResponse>(body, _serializerSettings);
                if (isDeserialized && error?.ErrorMessage != null)
                {
                    return error;
                }
            }
            return new ErrorResponse
            {
                ErrorCode = ((int)response.StatusCode).ToString(),
                ErrorMessage = response.ReasonPhrase,
            };
        }
    }
}
