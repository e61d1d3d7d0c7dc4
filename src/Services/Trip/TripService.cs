using TelteRex.Models.Environment;
using TelteRex.Services.TripApi;
using TelteRex.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelteRex.Services.Trip
{
    /// <summary>
    /// The travellers' trips from the trip API: upcoming and old ones, one trip, and cancelling and
    /// rebooking a trip.
    /// </summary>
    public class TripService : ITripService
    {
        private const string TripsEndPoint = "trips";

        private readonly ITripApiClient _tripApiClient;

        public TripService(ITripApiClient tripApiClient)
        {
            _tripApiClient = tripApiClient;
        }

        private static string BaseUri => EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization;

        public async Task<Models.Trips.Trip> GetTripAsync(int tripId)
        {
            return await _tripApiClient.GetAsync<Models.Trips.Trip>(BaseUri, $"{TripsEndPoint}/{tripId}");
        }

        /// <summary>
        /// Trips of these travellers that are not yet over and start within noOfDays.
        /// </summary>
        public async Task<List<Models.Trips.Trip>> GetTripsAsync(List<TravelerViewModel> travelers, int noOfDays)
        {
            return await _tripApiClient.GetAsync<List<Models.Trips.Trip>>(BaseUri, $"{TripsEndPoint}?days={noOfDays}{TravelerQuery(travelers)}");
        }

        /// <summary>
        /// Trips of these travellers that have started.
        /// </summary>
        public async Task<List<Models.Trips.Trip>> GetOldTripsAsync(List<TravelerViewModel> travelers)
        {
            return await _tripApiClient.GetAsync<List<Models.Trips.Trip>>(BaseUri, $"{TripsEndPoint}/old?{TravelerQuery(travelers).TrimStart('&')}");
        }

        public async Task<string> CancelTripAsync(int tripId)
        {
            return await _tripApiClient.PatchAsync<string>(BaseUri, $"{TripsEndPoint}/{tripId}/cancel", null);
        }

        public async Task<string> ReScheduleTripAsync(int tripId)
        {
            return await _tripApiClient.PatchAsync<string>(BaseUri, $"{TripsEndPoint}/{tripId}/reschedule", null);
        }

        private static string TravelerQuery(List<TravelerViewModel> travelers)
        {
            return string.Concat(travelers.Select(t => $"&travelerIds={t.Id}"));
        }
    }
}
