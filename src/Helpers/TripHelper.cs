/*
 * SetTrips matches each received trip to its traveller by id and hands both to SetTrip. SetTrip
 * writes the display fields onto that same trip object. The returned list is new and sorted, but
 * it holds the same objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelteRex.Models.Trips;
using TelteRex.Theme;
using TelteRex.ViewModels;

namespace TelteRex.Helpers
{
    /// <summary>
    /// Fills the display fields of trips as the trip API sends them: their traveller, friendly
    /// date and times, state flags, colours and screen-reader text.
    /// </summary>
    public static class TripHelper
    {
        private static readonly CultureInfo Swedish = new CultureInfo("sv-SE");

        /// <summary>
        /// Sets each trip up with its traveller from travelers. Upcoming trips come soonest first,
        /// old trips latest first.
        /// </summary>
        public static List<Trip> SetTrips(List<Trip> trips, List<TravelerViewModel> travelers, bool isOld = false)
        {
            var result = new List<Trip>();
            // A null list gives an empty list, never null.
            if (trips == null)
                return result;

            foreach (var trip in trips)
            {
                // Find gives null when no traveller has this travelerId, and SetTrip handles that
                // case. The travelers list itself must not be null.
                SetTrip(trip, travelers.Find(t => t.Id == trip.travelerId));
                result.Add(trip);
            }

            // For example, pickups at 08:00 and 10:00 come back as 10:00 then 08:00 when isOld is
            // set, and as 08:00 then 10:00 otherwise.
            return isOld
                ? result.OrderByDescending(t => t.pickupDateTime).ToList()
                : result.OrderBy(t => t.pickupDateTime).ToList();
        }

        public static void SetTrip(Trip trip, TravelerViewModel traveler)
        {
            trip.traveler = traveler;
            // A trip with no traveller stays visible; otherwise the traveller's ShowTrips decides.
            trip.isVisible = traveler?.ShowTrips ?? true;
            // Swedish culture gives Swedish weekday and month names and a 24-hour clock.
            trip.friendlyDate = trip.pickupDateTime.ToString("dddd d MMMM", Swedish);
            trip.friendlyPickupTime = trip.pickupDateTime.ToString("HH:mm", Swedish);
            trip.friendlyDropoffTime = trip.dropOffDateTime.ToString("HH:mm", Swedish);
            trip.setFriendlyState();
            trip.SetState();

            // Any one of these four flags picks the cancel colours. In both branches the border
            // takes the icon colour.
            if (trip.isCancelled || trip.isStateCancelled || trip.isStateLateCancelled || trip.isStateBom)
            {
                trip.headerColor = StyleConstants.TripHeaderColorCancel;
                trip.iconColor = StyleConstants.TripIconColorCancel;
                trip.bodyColor = StyleConstants.TripBodyColorCancel;
                trip.borderColor = StyleConstants.TripIconColorCancel;
            }
            else
            {
                trip.headerColor = StyleConstants.TripHeaderColor;
                trip.iconColor = StyleConstants.TripIconColor;
                trip.bodyColor = StyleConstants.TripBodyColor;
                trip.borderColor = StyleConstants.TripIconColor;
            }

            // A trip that lacks its traveller, either end or its current state is not passed to
            // SetTripInfo.
            if (traveler != null && trip.pickup != null && trip.dropOff != null && trip.currentState != null)
            {
                trip.SetTripInfo();
            }
        }
    }
}
