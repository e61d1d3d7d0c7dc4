/*
 * Contract for asynchronously fetching the list of travelers.
 */
using TelteRex.Models.Travelers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelteRex.Services.Traveler
{
    public interface ITravelerService
    {
        Task<List<Models.Travelers.Traveler>> GetTravelersAsync();
    }
}
