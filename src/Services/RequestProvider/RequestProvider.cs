/*
 * Sends JSON requests over HTTP through one shared instance and turns the replies into results.
 * Every public method first asks GetHttpClient for a client that carries the Accept header, the
 * authorization and any custom headers, then sends its request and reads the reply. Each method
 * handles failures its own way: GetAsync and PutAsync pass exceptions on to the caller, PatchAsync
 * and DeleteAsync return "ok", a status name or the exception text, and PostAsync returns default.
 * Bodies are read with the serializer settings built once in the constructor.
 */
using TelteRex.Analytic;
using TelteRex.Services.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace TelteRex.Services.RequestProvider
{
    /*
     * En Http-provider som hanterar de olika anrop som ska göras mot servern. 
     */
    public class RequestProvider
    {
        /// <summary>
        /// One shared handler, and so one connection pool, for all requests; each request gets a
        /// client of its own over it, so the headers set in GetHttpClient go with that request only.
        /// </summary>
        private readonly HttpClientHandler httpHandler = new HttpClientHandler();
        /// <summary>
        /// Property names map to camelCase, so FirstName is read from "firstName"; dates convert to
        /// local time, and null members are left out when writing.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;

        private RequestProvider()
        {
            _serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                NullValueHandling = NullValueHandling.Ignore,
            };

            // Enums are matched by name, so a field holding "Active" maps to that member rather
            // than needing its number.
            _serializerSettings.Converters.Add(new StringEnumConverter());
        }

        /// <summary>
        /// Created when the type is first used; the private constructor makes this the only
        /// instance, so httpHandler is shared by every caller.
        /// </summary>
        private static readonly RequestProvider _instance = new RequestProvider();

        // Singleton instance to benefit from connection pool of HttpClient 

        public static RequestProvider Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The header steps run in this order and later ones win: first the bearer token, then
        /// authHeader, then the custom headers.
        /// </summary>
        private HttpClient GetHttpClient(string token, Tuple<string, string> authHeader, Dictionary<string, string> customHeaders)
        {
            // A client over the shared handler, because:
            // * The handler holds the connection pool - so we benefit by not creating new pools for each request.
            // * I disposing HttpClient you can run into issues such as socket exhaustion.
            // * Could have used IHttpClientFactory, but not available with Mono/XF when this sample was last updated => https://github.com/dotnet/corefx/issues/42431
            // * If you need to use multiple HttpClient, please do remember to implement DelegatingHandler instead of modifying the HTTPClient after it was created! 
            var httpClient = new HttpClient(httpHandler, false);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The default token is the empty string, which sends no bearer header at all.
            if (!string.IsNullOrEmpty(token))
            {
                // An authHeader given too replaces the bearer value.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            if (authHeader != null)
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authHeader.Item1, authHeader.Item2);
            }

            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    // Removing first makes a custom header replace one already set, such as Accept
                    // from above, instead of adding a second value beside it.
                    httpClient.DefaultRequestHeaders.Remove(header.Key);
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }

            return httpClient;
        }

        /// <summary>
        /// A success status gives the deserialized body; any other status gives default, which is
        /// null for reference types, without an exception, so a null result may mean either a
        /// failing status or a body of null.
        /// </summary>
        public async Task<TResult> GetAsync<TResult>(string uri, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null)
        {
            var serialized = string.Empty;
            try
            {

                var client = GetHttpClient(token, authHeader, customHeaders);
                var response = await client.GetAsync(uri);
                serialized = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {

                    // Deserialization runs on a pool thread through Task.Run, off the caller's
                    // context.
                    return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                }
                else
                {

                    return default;
                }
            }
            catch (Exception ex)
            {
                // HelpLink carries the reply body to the caller for diagnosis; it stays empty when
                // the failure came before the body was read.
                ex.HelpLink = serialized;

                throw ex;
            }
        }

        /// <summary>
        /// Returns "ok" on a success status and the status name otherwise; a thrown exception is
        /// reported to AppCenterAnalyze and its text is returned, so failed requests come back as
        /// text instead of exceptions.
        /// </summary>
        public async Task<string> PatchAsync<TResult>(string uri, string data, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null)
        {
            try
            {
                var client = GetHttpClient(token, authHeader, customHeaders);
                // Note ::  System Framework version 4.8 does not contain HttpMethod.Patch, instead we have to implement it ourselves:)
                var content = new StringContent(data, Encoding.UTF8, "application/json");
                var response = await client.PatchAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return "ok";
                }
                // Status names come from the enum, so 404 gives "NotFound"; a code the enum does
                // not name comes back as its number, such as "499".
                return response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                // The report has one property whose key joins the reflected type name and the
                // method name with a colon and whose value is the full exception text.
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                AppCenterAnalyze.AnalyzeError(ex,properties);
                return ex.ToString();
            }
        }

        /// <summary>
        /// Sends a DELETE to the address with no body and answers like PatchAsync: "ok", the status
        /// name, or the exception text after reporting it.
        /// </summary>
        public async Task<string> DeleteAsync<TResult>(string uri, string data, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null)
        {
            {
                try
                {
                    var client = GetHttpClient(token, authHeader, customHeaders);
                    var response = await client.DeleteAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        return "ok";
                    }
                    return response.StatusCode.ToString();
                }
                catch (Exception ex)
                {

                    MethodBase method = MethodInfo.GetCurrentMethod();
                    var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                    AppCenterAnalyze.AnalyzeError(ex,properties);
                    return ex.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the deserialized body on a success status and default otherwise; only thrown
        /// exceptions are reported, while a failing status returns default with no report.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(string uri, string data, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null)
        {
            {
                string serialized;
                try
                {
                    HttpClient client = GetHttpClient(token, authHeader, customHeaders);

                    var content = new StringContent(data, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(uri, content);

                    serialized = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                    };
                    response.RequestMessage.ToString();
                    return default;
                }
                catch (Exception ex)
                {

                    MethodBase method = MethodInfo.GetCurrentMethod();
                    var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                    AppCenterAnalyze.AnalyzeError(ex,properties);
                    return default;
                }
            }
        }
        /// <summary>
        /// Unlike the other senders, a failing status throws an Exception whose message is the
        /// reason phrase, for example "Bad Request", and every exception reaches the caller.
        /// </summary>
        public async Task<TResult> PutAsync<TResult>(string uri, string data, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null)
        {
            {
                string serialized;
                try
                {
                    HttpClient client = GetHttpClient(token, authHeader, customHeaders);

                    var content = new StringContent(data, Encoding.UTF8, "application/json");
                    var response = await client.PutAsync(uri, content);

                    serialized = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                    };
                    throw new Exception(response.ReasonPhrase);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
