/*
 * Trip contract: fetch one trip by id, fetch trips for a list of traveler view models within a
 * number of days or without one, and cancel or reschedule by id.
 */
using TelteRex.Models.Trips;
using TelteRex.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelteRex.Services.Trip
{
    public interface ITripService
    {
        Task<Models.Trips.Trip> GetTripAsync(int tripId);
        Task<List<Models.Trips.Trip>> GetTripsAsync(List<TravelerViewModel> travelers, int noOfDays);
        Task<List<Models.Trips.Trip>> GetOldTripsAsync(List<TravelerViewModel> travelers);

        /// <summary>
        /// Cancel and reschedule return plain strings instead of trip models.
        /// </summary>
        Task<string> CancelTripAsync(int tripId);
        Task<string> ReScheduleTripAsync(int tripId);
    }
}
