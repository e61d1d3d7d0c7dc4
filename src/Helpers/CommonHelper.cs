using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using TelteRex.Analytic;
using TelteRex.Models;

namespace TelteRex.Helpers
{
    /// <summary>
    /// Token expiry and claims from a sign-in result, the API's error body, and texts for the trip
    /// filter.
    /// </summary>
    public static class CommonHelper
    {
        private static readonly string[] ShortWeekdays = { "Mån", "Tis", "Ons", "Tor", "Fre", "Lör", "Sön" };

        /// <summary>
        /// The token's expiry as a round-trip date string, or null when there is no result.
        /// </summary>
        public static string GetExpireDate(AuthenticationResult result)
        {
            return result?.ExpiresOn.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the signed-in user's claims into claims; the first value of a claim type wins.
        /// </summary>
        public static void GetClaims(AuthenticationResult result, Dictionary<string, string> claims)
        {
            if (result?.ClaimsPrincipal == null)
                return;

            foreach (var claim in result.ClaimsPrincipal.Claims)
            {
                if (!claims.ContainsKey(claim.Type))
                {
                    claims[claim.Type] = claim.Value;
                }
            }
        }

        /// <summary>
        /// Minutes left until the stored expiry, negative once it has passed. A missing or
        /// unreadable expiry counts as expired now.
        /// </summary>
        public static double MinutesTokenExpired(string expire)
        {
            if (!DateTimeOffset.TryParse(expire, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expires))
                return 0;

            return (expires - DateTimeOffset.Now).TotalMinutes;
        }

        /// <summary>
        /// Reads the API's error body and reports it to analytics; a body that is not an error
        /// response is ignored.
        /// </summary>
        public static void ParseError(string errorJson)
        {
            if (string.IsNullOrEmpty(errorJson))
                return;

            try
            {
                var error = JsonConvert.DeserializeObject<ErrorResponse>(errorJson);
                if (error?.ErrorMessage == null)
                    return;

                AppCenterAnalyze.AnalyzeEvent("ApiError", new Dictionary<string, string>
                {
                    { "ErrorCode", error.ErrorCode ?? "" },
                    { "ErrorCategory", error.ErrorCategory ?? "" },
                    { "OperationId", error.OperationId ?? "" },
                    { "ErrorMessage", error.ErrorMessage },
                });
            }
            catch (JsonException)
            {
            }
        }

        /// <summary>
        /// Escapes an e-mail address for a query string, so that "+" and "@" arrive as typed.
        /// </summary>
        public static string EscapeEmail(string email)
        {
            return Uri.EscapeDataString(email ?? string.Empty);
        }

        /// <summary>
        /// "Alla" when no weekday is chosen, else the chosen days' short names (1 = Monday to
        /// 7 = Sunday) in week order.
        /// </summary>
        public static string getShortDatesToShowForFilter(List<int> days)
        {
            if (days == null || days.Count == 0)
                return "Alla";

            return string.Join(", ", days.Where(day => day >= 1 && day <= 7).Distinct().OrderBy(day => day).Select(day => ShortWeekdays[day - 1]));
        }
    }
}
