/*
 * Adds PATCH requests to HttpClient as extension methods. The string overloads turn the address
 * into a Uri with CreateUri. The overloads without a token pass CancellationToken.None. The
 * overload taking a Uri and a token builds the request itself and sends it through SendAsync.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TelteRex.Services.Extensions
{
    /* En Http-extension som hanterar de olika anrop som ska göras mot servern. */
    public static class HttpClientExtensions
    {
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
        {
            return client.PatchAsync(CreateUri(requestUri), content);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content)
        {
            return client.PatchAsync(requestUri, content, CancellationToken.None);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return client.PatchAsync(CreateUri(requestUri), content, cancellationToken);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            // The method is given by its text, and the content is attached to the request before
            // it is sent with the caller's token.
            return client.SendAsync(new HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), requestUri) { Content = content }, cancellationToken);
        }

        private static Uri CreateUri(string uri)
        {
            // A null or empty string gives a null Uri, which leaves the address to the client's
            // BaseAddress; RelativeOrAbsolute accepts both "orders/5" and a full address.
            return string.IsNullOrEmpty(uri) ? null : new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
