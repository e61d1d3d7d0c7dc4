/*
 * Fetches the traveller list with one GET through the injected trip API client, at "travelers"
 * under the active environment's API base.
 */
using TelteRex.Models.Environment;
using TelteRex.Services.TripApi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelteRex.Services.Traveler
{
    /// <summary>
    /// The travellers that the signed-in user may see, from the trip API.
    /// </summary>
    public class TravelerService : ITravelerService
    {
        private const string TravelersEndPoint = "travelers";

        private readonly ITripApiClient _tripApiClient;

        public TravelerService(ITripApiClient tripApiClient)
        {
            _tripApiClient = tripApiClient;
        }

        public async Task<List<Models.Travelers.Traveler>> GetTravelersAsync()
        {
            // The base is read on each call, so an environment switch applies to the next call. An
            // error answer reaches the caller as the client's TripserviceApiException.
            return await _tripApiClient.GetAsync<List<Models.Travelers.Traveler>>(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointAuthorization, TravelersEndPoint);
        }
    }
}
