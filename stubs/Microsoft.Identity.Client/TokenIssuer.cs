// Sign-in stand-in for MSAL / Azure AD B2C: makes the tokens of a sign-in, unsigned JWTs
// (header {"alg":"none","typ":"JWT"}, empty signature) with the e-mail, name, object id, client
// id, authority, scopes and an expiry one hour ahead, and the claims principal of their claims.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Identity.Client
{
    internal static class TokenIssuer
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        public static AuthenticationResult Issue(string clientId, string authority, IEnumerable<string> scopes, StoredAccount stored)
        {
            var scopeList = (scopes ?? Enumerable.Empty<string>()).ToList();
            var issuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var expires = issuedAt + (long)Lifetime.TotalSeconds;

            var payload = new JObject
            {
                ["emails"] = new JArray(stored.Username),
                ["email"] = stored.Username,
                ["name"] = stored.Name,
                ["oid"] = stored.ObjectId,
                ["sub"] = stored.ObjectId,
                ["aud"] = clientId,
                ["iss"] = authority,
                ["scp"] = string.Join(" ", scopeList),
                ["iat"] = issuedAt,
                ["exp"] = expires,
            };

            // The id token tells who signed in; it carries the same claims less the scopes.
            var idPayload = (JObject)payload.DeepClone();
            idPayload.Remove("scp");

            return new AuthenticationResult(
                Encode(payload),
                DateTimeOffset.FromUnixTimeSeconds(expires),
                Encode(idPayload),
                new Account(stored, authority),
                stored.ObjectId,
                scopeList,
                PrincipalOf(payload, authority));
        }

        private static string Encode(JObject payload)
        {
            var header = new JObject { ["alg"] = "none", ["typ"] = "JWT" };
            return Base64Url(header) + "." + Base64Url(payload) + ".";
        }

        private static string Base64Url(JObject json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // One claim for each payload value; an array gives one claim for each of its elements.
        private static ClaimsPrincipal PrincipalOf(JObject payload, string issuer)
        {
            var claims = new List<Claim>();
            foreach (var property in payload.Properties())
            {
                var values = property.Value is JArray array ? array.Values<JValue>() : new[] { (JValue)property.Value };
                foreach (var value in values)
                {
                    var valueType = value.Type == JTokenType.Integer ? ClaimValueTypes.Integer64 : ClaimValueTypes.String;
                    var text = Convert.ToString(value.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                    claims.Add(new Claim(property.Name, text, valueType, issuer ?? ClaimsIdentity.DefaultIssuer));
                }
            }
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt"));
        }
    }
}
