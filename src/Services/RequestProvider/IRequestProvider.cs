/*
 * Typed GET request contract with an optional token, one auth header pair and custom headers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelteRex.Services.RequestProvider
{
    public interface IRequestProvider
    {
        Task<TResult> GetAsync<TResult>(string uri, string token = "", Tuple<string, string> authHeader = null, Dictionary<string, string> customHeaders = null);
    }
}
