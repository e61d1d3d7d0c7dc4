/*
 * Caches travelers, per-traveler trips and the access token as strings through Storage, turning
 * lists into JSON with Newtonsoft. Each value has its own key: "travelers", "accesstoken", or the
 * traveler id as text for that traveler's trips.
 */
using TelteRex.Helpers;
using TelteRex.Models.Travelers;
using TelteRex.Models.Trips;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelteRex.Data
{
    public class TempStorage
    {
        public static async Task StoreTravelers(List<Traveler> travelers, int max)
        {
            // A null list leaves the previously stored travelers untouched.
            if (travelers == null)
                return;

            // This empty list is always replaced by one of the branches below.
            List<Traveler> _travelers = new List<Traveler>();
            // Only the first max travelers are kept; for example, 12 travelers with max 10 stores
            // indices 0 to 9. A negative max makes GetRange throw.
            if (travelers.Count > max)
            {
                _travelers = travelers.GetRange(0, max);
            }
            else
            {
                _travelers = travelers;
            }

            string travelersStr = JsonConvert.SerializeObject(_travelers);
            await Storage.StoreData("travelers", travelersStr);
        }

        public static async Task<List<Traveler>> GetTravelers()
        {
            var travelersStr = await Storage.GetData("travelers");

            // Unlike GetTripsForTraveler, a deserialization failure is not caught here and reaches
            // the caller.
            return JsonConvert.DeserializeObject<List<Traveler>>(travelersStr);
        }

        public static async Task StoreAccessToken(string token)
        {
            await Storage.StoreData("accesstoken", token);
        }

        public static async Task<string> GetAccessToken()
        {
            return await Storage.GetData("accesstoken");
        }

        public static async Task<List<Trip>> GetTripsForTraveler(int travelerId)
        {
            try
            {
                // Trips are keyed by the traveler id as text, so id 42 reads the key "42".
                var tripsStr = await Storage.GetData(travelerId.ToString());
                return JsonConvert.DeserializeObject<List<Trip>>(tripsStr);
            }
            catch (Exception ex)
            {
                // Any failure, whether in reading or in parsing, yields null instead of an
                // exception.
                return null;
            }
        }

        public static async Task StoreTripsForTraveler(List<Trip> trips, int travelerId)
        {
            // A null list leaves the trips already stored for this traveler untouched.
            if (trips == null)
                return;

            string tripsStr = JsonConvert.SerializeObject(trips);
            await Storage.StoreData(travelerId.ToString(), tripsStr);
        }
    }
}
