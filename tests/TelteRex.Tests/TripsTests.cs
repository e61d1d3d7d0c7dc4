using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelteRex.Exceptions;
using TelteRex.ViewModels;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// The signed-in user's travellers and their trips through the app's services.
    /// </summary>
    [Collection("Trip server")]
    public class TripsTests
    {
        /// <summary>
        /// Shared by every test in the "Trip server" collection, so all tests use the same server
        /// and services.
        /// </summary>
        private readonly TripServerFixture _app;

        public TripsTests(TripServerFixture app)
        {
            _app = app;
        }

        private async Task<List<TravelerViewModel>> TravelersAsync()
        {
            // GetTripsAsync takes view models, so the traveller models are wrapped one by one in
            // TravelerViewModel.
            return (await _app.TravelerService.GetTravelersAsync()).Select(t => new TravelerViewModel(t)).ToList();
        }

        [Fact]
        public async Task UserGetsTheTravelersTheyMaySee()
        {
            await _app.SignInAsync(TripServerFixture.Admin);

            var travelers = await _app.TravelerService.GetTravelersAsync();

            // The Admin administers Anna and also sees Olof, so both come back, in this order.
            Assert.Equal(new[] { "Anna Svensson", "Olof Nilsson" }, travelers.Select(t => t.givenName + " " + t.surname));
            Assert.Equal(1, travelers[0].travelerOrganizationId);
        }

        [Fact]
        public async Task UpcomingTripsWithinTheDaysAndOldTripsBeforeNow()
        {
            await _app.SignInAsync(TripServerFixture.Admin);
            var travelers = await TravelersAsync();

            var upcoming = await _app.TripService.GetTripsAsync(travelers, 30);
            var old = await _app.TripService.GetOldTripsAsync(travelers);
            // Passing only the view model with Id 1 should limit the result to Anna's trips.
            var annasOnly = await _app.TripService.GetTripsAsync(travelers.Where(t => t.Id == 1).ToList(), 30);

            // With 30 days requested, drop-offs up to 31 days from now are accepted.
            Assert.All(upcoming, t => Assert.InRange(t.dropOffDateTime, DateTime.Now, DateTime.Now.AddDays(31)));
            Assert.Contains(upcoming, t => t.id == 106 && t.travelerId == 1);
            Assert.Contains(upcoming, t => t.id == 203 && t.travelerId == 2);
            Assert.DoesNotContain(upcoming, t => t.id == 109);
            Assert.All(old, t => Assert.True(t.pickupDateTime < DateTime.Now));
            Assert.Contains(old, t => t.id == 101 && t.currentState.stateDescription == "Genomförd");
            Assert.All(annasOnly, t => Assert.Equal(1, t.travelerId));
        }

        [Fact]
        public async Task OneTripByItsId()
        {
            await _app.SignInAsync(TripServerFixture.Admin);

            var trip = await _app.TripService.GetTripAsync(104);

            Assert.Equal("Upphämtad", trip.currentState.stateDescription);
            Assert.Equal("Sveavägen 10", trip.pickup.street);
            Assert.Equal("Danderyd", trip.dropOff.city);
            Assert.Equal("7351", trip.samtransVehicleId);
            Assert.Equal("Johan Ek", trip.driver.name);
        }

        [Fact]
        public async Task CancelThenRebook()
        {
            await _app.SignInAsync(TripServerFixture.Admin);

            Assert.NotNull(await _app.TripService.CancelTripAsync(106));
            var cancelled = await _app.TripService.GetTripAsync(106);
            Assert.NotNull(await _app.TripService.ReScheduleTripAsync(106));
            var rebooked = await _app.TripService.GetTripAsync(106);

            Assert.True(cancelled.isCancelled);
            Assert.Equal("Avbokad", cancelled.currentState.stateDescription);
            Assert.False(rebooked.isCancelled);
            Assert.Equal("Bokad", rebooked.currentState.stateDescription);
        }

        [Fact]
        public async Task RefusedAnswerBecomesExceptionWithServersMessage()
        {
            await _app.SignInAsync(TripServerFixture.Viewer);

            // Trip 106 belongs to traveller 1, whom the Viewer may see but not administer, so the
            // cancel is refused.
            var e = await Assert.ThrowsAsync<TripserviceApiException>(() => _app.TripService.CancelTripAsync(106));

            Assert.Equal("Forbidden", e.ErrorResponse.ErrorCode);
            Assert.Contains("boka av", e.ErrorResponse.ErrorMessage);
        }

        [Fact]
        public async Task WithoutTokenTheServerRefuses()
        {
            // Clears the token that earlier sign-ins stored, so the next call goes out
            // unauthenticated; the other tests sign in again before they call.
            await _app.UserSettings.ApiToken.Set(null);

            var e = await Assert.ThrowsAsync<TripserviceApiException>(() => _app.TravelerService.GetTravelersAsync());

            Assert.Equal("Unauthorized", e.ErrorResponse.ErrorCode);
        }
    }
}
