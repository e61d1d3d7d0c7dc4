using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PhoneStandIn;
using Rg.Plugins.Popup.Services;
using TelteRex.Models.Cars;
using TelteRex.Models.Environment;
using TelteRex.Models.Trips;
using TelteRex.Services;
using TelteRex.Services.SignalR;
using TelteRex.ViewModels;
using TelteRex.Views;
using Xamarin.Forms;
using Xunit;

using static TelteRex.Tests.PhoneScreens;

namespace TelteRex.Tests
{
    /// <summary>
    /// The live car map and the push jobs in the phone stand-in against the trip server
    /// stand-in: the map following a posted position, MyMap, push registration, a push's popup and
    /// reload, PushPage and SignalRTest; then the rules they rest on.
    /// </summary>
    [Collection("Trip server")]
    public class MapAndPushJobsTests
    {
        private const string AndroidPush = "Bilen är på väg@@Din bil kommer snart@@{\"name\":\"tripontheway\",\"data\":{\"id\":108,\"travelerId\":1}}";

        private readonly TripServerFixture _server;

        public MapAndPushJobsTests(TripServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Read on each use from the active environment. Both position posts and the installation
        /// list go to this notification endpoint.
        /// </summary>
        private static string Server => EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointNotification;

        // The vehicle posts its position, as README shows.
        private static async Task PostPosition(string vehicle, double latitude, double longitude)
        {
            using (var http = new HttpClient())
            {
                // JsonSerializer keeps the property names as written by default, so the body
                // carries Latitude, Longitude and Source.
                var body = JsonSerializer.Serialize(new { Latitude = latitude, Longitude = longitude, Source = "gps" });
                var answer = await http.PostAsync(Server + "/api/vehicles/" + vehicle + "/position", new StringContent(body, Encoding.UTF8, "application/json"));
                // A rejected post fails the test here rather than later, as a map that never
                // moves.
                answer.EnsureSuccessStatusCode();
            }
        }

        // Apps that earlier tests started in this process may still listen for pushes until they
        // are collected; a phone runs one app.
        private static string Push(Phone phone, string message)
        {
            // Collect, run pending finalizers, then collect again. Objects freed only by a
            // finalizer are reclaimed on the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            return phone.Run("push " + message);
        }

        // The popups are shared by every app in this process, so none is left for the next test.
        private static void CloseThePopups(Phone phone)
        {
            // The stack is read again after every "back", so the loop stops only when no popup is
            // left, however many a test opened.
            while (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                phone.Run("back");
            }
        }

        [Fact]
        public async Task VisaKartaFollowsTheCarUntilTheUserLeavesAndMyMapShowsItsRoute()
        {
            // Posted before the app starts, so the first car pin comes from the position the hub
            // already holds.
            await PostPosition("7351", 59.35, 18.06);
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                phone.Run("tap Upphämtad");
                var map = phone.Run("tap Visa karta");
                // The page object is kept so its back-button command and its pins can be reached
                // after leaving it.
                var mapPage = OnMain(() => Shell.Current.CurrentPage);

                Assert.Contains("(//MyTripsPage/TripDetailPage/MapPage)", map);
                Assert.Contains("pin: Sveavägen 10, Stockholm @ 59.3345, 18.0632", map);
                Assert.Contains("pin: Vårdcentralen | Danderydsvägen 5, Danderyd @ 59.3920, 18.0410", map);
                // The car at its latest position, asked from the hub.
                Assert.Contains("pin: Bil | Startposition @ 59.3500, 18.0600", Until(phone, "show", "@ 59.3500, 18.0600"));

                // A second position must move the car pin and recentre the map on it at a 1 km
                // radius. Until retries because the update arrives asynchronously.
                await PostPosition("7351", 59.36, 18.05);
                var moved = Until(phone, "show", "@ 59.3600, 18.0500");
                Assert.Contains("pin: Bil | Startposition @ 59.3600, 18.0500", moved);
                Assert.Contains("map: centre 59.3600, 18.0500, radius 1 km", moved);

                // The page's back button in the navigation bar (the phone's back key does not use
                // it) runs GoBackCommand; the map has left the car's group.
                OnMain(() =>
                {
                    Shell.GetBackButtonBehavior(mapPage).Command.Execute(null);
                    return true;
                });
                Assert.Contains("(//MyTripsPage/TripDetailPage)", phone.Screen);
                // Posted after leaving the map, so a page that left the car's group keeps its pin
                // at 59.36.
                await PostPosition("7351", 59.37, 18.04);
                // Gives a late update one second to arrive. A page still in the group would then
                // hold 59.37.
                phone.Run("wait 1");
                Assert.Equal(59.36, OnMain(() => ((CustomMap)((ContentPage)mapPage).Content).Pins.Single(p => ((CustomPin)p).TypeOfFlag == "Car").Position.Latitude));

                // MyMap: the car starts at the trip's pickup.
                var myMap = phone.Run("go MyMap");
                // Unlike MapPage, MyMap puts the car at the pickup address and centres there with
                // a 10 km radius.
                Assert.Contains("pin: Bil | Sveavägen 10, Stockholm @ 59.3345, 18.0632", myMap);
                Assert.Contains("pin: Vårdcentralen | Danderydsvägen 5, Danderyd @ 59.3920, 18.0410", myMap);
                Assert.Contains("map: centre 59.3345, 18.0632, radius 10 km", myMap);
                phone.Run("back");
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task AHubStartedAgainSendsEachPositionOnce()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // A client of its own, outside the app's map, so only this handler counts the
                // position.
                var client = new SignalRClient();
                var received = 0;
                // Counts only the latitude posted below, so positions of other cars or tests are
                // left out. Interlocked is used because the event may fire on another thread.
                client.PositionChanged += (sender, e) => { if (e.Latitude == 59.31) Interlocked.Increment(ref received); };
                Assert.True(await client.StartSignalService());
                await client.StartListenToCar("4812");
                // As after a failed join: the hub is started again and the car joined again.
                Assert.True(await client.StartSignalService());
                await client.StartListenToCar("4812");

                await PostPosition("4812", 59.31, 18.02);
                // There is nothing to poll, so a fixed second is given for the event to arrive
                // before the car is left.
                Thread.Sleep(1000);
                await client.StopListenToCar("4812");

                Assert.Equal(1, received);
            }
        }

        [Fact]
        public void AddressesGeocodingDoesNotFindStayOnTheMapsAndAMapWithoutATripIsReported()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // The app writes its error reports to the error stream. A synchronized writer
                // takes them even when they come from other threads.
                var reports = new StringWriter();
                var standardError = Console.Error;
                Console.SetError(TextWriter.Synchronized(reports));
                try
                {
                    phone.Run("go MyMap");
                    phone.Run("back");
                }
                finally
                {
                    // Restored in finally so a failing step does not leave the process's error
                    // stream captured.
                    Console.SetError(standardError);
                }

                // A trip without stored coordinates, whose addresses geocoding does not find.
                OnMain(() => TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel.CurrentTrip = new Trip
                {
                    pickup = new Pickup { street = "Okänd väg 1", city = "Ingenstans", description = "Hemma" },
                    dropOff = new Dropoff { street = "Okänd väg 2", city = "Ingenstans", description = "Borta" },
                });
                // Opening MapPage for this trip must still give a pin for each address and a map
                // centre, whatever coordinates geocoding returned.
                var map = phone.Run("go MapPage");

                // MyMap opened with no current trip is expected to report a
                // NullReferenceException, not crash; the Crashes check below confirms the app went
                // on.
                Assert.Contains("[appcenter] error System.NullReferenceException", reports.ToString());
                Assert.Contains("MyMap:UpdateMap=", reports.ToString());
                Assert.Contains("pin: Hemma | Okänd väg 1, Ingenstans @", map);
                Assert.Contains("pin: Borta | Okänd väg 2, Ingenstans @", map);
                Assert.Contains("map: centre", map);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void MapOnlyInItsTimeWindowForALiveTripWithAFourCharacterCar()
        {
            using (var phone = _server.LogIn(TripServerFixture.Viewer))
            {
                // Built on the main thread, like every app object, and reused for each case so
                // only the trip changes.
                var detail = OnMain(() => new TripDetailViewModel());
                // Sets a fresh trip on the view model and calls ShowMap. It then takes the screen
                // and goes back once, leaving either the map or the message shown.
                string ShowMap(double pickupMinutes, double dropOffMinutes, string state = "Bokad", string car = "7351")
                {
                    OnMain(() =>
                    {
                        detail.trip = new Trip
                        {
                            id = 1, pickupDateTime = DateTime.Now.AddMinutes(pickupMinutes), dropOffDateTime = DateTime.Now.AddMinutes(dropOffMinutes),
                            samtransVehicleId = car, currentState = new TripState { stateDescription = state },
                        };
                        // Wait blocks the test thread, not the main thread, so the part of ShowMap
                        // still running there can finish.
                        return detail.ShowMap();
                    }).Wait();
                    var screen = phone.Screen;
                    phone.Run("back");
                    return screen;
                }

                // From 30 minutes before pickup to 60 minutes after drop-off.
                Assert.Contains("/MapPage)", ShowMap(29, 60));
                // Pickup in 31 minutes is one minute before the 30-minute window opens; 29 minutes
                // fits.
                Assert.Contains("Resan ligger inte inom godkänt tidsintervall", ShowMap(31, 60));
                Assert.Contains("/MapPage)", ShowMap(-120, -59));
                // Drop-off 59 minutes ago is inside the 60-minute tail; 61 minutes ago is outside
                // it.
                Assert.Contains("Resan ligger inte inom godkänt tidsintervall", ShowMap(-120, -61));
                Assert.Contains("Resan har status : Avbokad", ShowMap(0, 30, state: "Avbokad"));
                // A three-character vehicle id is refused as incomplete car information.
                var incomplete = ShowMap(0, 30, car: "735");
                Assert.Contains("Kartan ej tillgänglig", incomplete);
                Assert.Contains("ofullständig information om bilen", incomplete);
                // After the last back, the phone is on the trips list and no map is left open.
                Assert.Contains("(//MyTripsPage)", phone.Screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task LoginRegistersTheDeviceWithItsTravellersAsTags()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            using (var http = new HttpClient())
            {
                // Read through the app's own service container, so the test finds this device's
                // installation among those of other devices.
                var device = ServiceContainer.Resolve<IDeviceInstallationService>().GetDeviceId();
                var installations = JsonDocument.Parse(await http.GetStringAsync(Server + "/api/notifications/installations")).RootElement;

                var mine = installations.EnumerateArray().Single(i => i.GetProperty("installationId").GetString() == device);
                // The tags are the admin's traveller ids as strings, in the order 1, 2.
                Assert.Equal(new[] { "1", "2" }, mine.GetProperty("tags").EnumerateArray().Select(t => t.GetString()));
                Assert.Equal("fcm", mine.GetProperty("platform").GetString());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task PushShowsItsPopupOnPushPageAndReloadsTheTrips()
        {
            // Signs the fixture in as the admin before its TripService cancels and reschedules
            // trip 108.
            await _server.SignInAsync(TripServerFixture.Admin);
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // Before any push, PushPage has no message.
                Assert.Contains("(nothing yet)", phone.Run("go PushPage"));
                // Cancelled on the server before the push, so the reload the push starts must show
                // trip 108 as Avbokad.
                await _server.TripService.CancelTripAsync(108);
                try
                {
                    var popup = Push(phone, AndroidPush);
                    // Ok closes the popup and leaves PushPage showing the raw message it received.
                    var pushPage = phone.Run("tap Ok");
                    var list = phone.Run("back");

                    Assert.Contains("(popup over //MyTripsPage/PushPage)", popup);
                    Assert.Contains("Bilen är på väg\nDin bil kommer snart\n[1] Ok", popup);
                    Assert.Contains("Received message:\n" + AndroidPush, pushPage);
                    // Row picks the Storgatan 3 trip's line from the reloaded list.
                    Assert.Contains("{f05e} | Avbokad", Row(list, "Storgatan 3"));
                }
                finally
                {
                    CloseThePopups(phone);
                    // Puts trip 108 back for the other tests, even when an assertion above failed.
                    await _server.TripService.ReScheduleTripAsync(108);
                }
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task SilentPushOnlyReloadsTheTrips()
        {
            await _server.SignInAsync(TripServerFixture.Admin);
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                await _server.TripService.CancelTripAsync(108);
                try
                {
                    // Prefixed with "silent ", the push must open no popup, yet the list still
                    // reloads and shows trip 108 cancelled.
                    var screen = Push(phone, "silent " + AndroidPush);

                    Assert.DoesNotContain("popup", screen);
                    Assert.Contains("{f05e} | Avbokad", Row(screen, "Storgatan 3"));
                }
                finally
                {
                    CloseThePopups(phone);
                    await _server.TripService.ReScheduleTripAsync(108);
                }
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task AnIphoneReadsThePushFromItsApsJson()
        {
            await _server.SignInAsync(TripServerFixture.Admin);
            try
            {
                // The server asks iOS for app 2.0.0 and OS 15.0.
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", "iOS");
                // App 2.0.0 on OS 16.0 meets the iOS minimums the server asks, so neither update
                // check calls for an update.
                System.Environment.SetEnvironmentVariable("TELTEREX_APP_VERSION", "2.0.0");
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", "16.0");
                using (var phone = _server.LogIn(TripServerFixture.Admin))
                {
                    await _server.TripService.CancelTripAsync(108);
                    try
                    {
                        // The iOS payload carries title, message and the event inside "aps", with
                        // the event under "_event".
                        var popup = Push(phone, "{\"aps\":{\"title\":\"Resan är avbokad\",\"message\":\"Resan till Storgatan 3\",\"_event\":{\"name\":\"tripcancelled\",\"data\":{\"id\":108,\"travelerId\":1}}}}");
                        var list = phone.Run("back");

                        Assert.Contains("Resan är avbokad\nResan till Storgatan 3\n[1] Ok", popup);
                        Assert.Contains("{f05e} | Avbokad", Row(list, "Storgatan 3"));
                    }
                    finally
                    {
                        CloseThePopups(phone);
                        await _server.TripService.ReScheduleTripAsync(108);
                    }
                    Assert.Empty(phone.Crashes);
                }
            }
            finally
            {
                // Cleared in the outer finally so later tests do not run as this iPhone.
                System.Environment.SetEnvironmentVariable("TELTEREX_PLATFORM", null);
                System.Environment.SetEnvironmentVariable("TELTEREX_APP_VERSION", null);
                System.Environment.SetEnvironmentVariable("TELTEREX_OS_VERSION", null);
            }
        }

        [Fact]
        public void SignalRTestStartsTheHubOnlyForASignedInUser()
        {
            // A fresh device with no account stored, so the app starts signed out and stays there
            // until Login is tapped.
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Viewer))
            {
                phone.Run("go SignalRTest");
                // Before Login, starting the hub fails and the page reports it.
                Assert.Contains("Testar SignalR\n[1] Starta\nSignalR kunde inte ansluta", phone.Run("tap Starta"));
                phone.Run("back");

                phone.Run("tap Login");
                phone.Run("go SignalRTest");
                // The same page connects once the user has signed in.
                Assert.Contains("Testar SignalR\n[1] Starta\nSignalR är ansluten", phone.Run("tap Starta"));
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
