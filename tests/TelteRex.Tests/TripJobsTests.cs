/*
 * Checks the trip pages after sign-in in two ways. Screen tests log in, drive taps and read the
 * rendered text line by line; a trip card is one line whose cells are split by " | ". Rule tests
 * build MyTripsViewModel or TripDetailViewModel directly on the main thread with OnMain, set
 * fields and read the results. Helpers select card lines, read card header colours from the visual
 * tree and count list changes raised off the main thread. Tests that change trip 108 on the server
 * put it back, in a finally block or by rebooking it in the same test, because the fixture is
 * shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PhoneStandIn;
using TelteRex.Models.Filter;
using TelteRex.Models.Travelers;
using TelteRex.Models.Trips;
using TelteRex.Services.Settings;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xunit;

using static TelteRex.Tests.PhoneScreens;

namespace TelteRex.Tests
{
    /// <summary>
    /// The trip jobs in the phone stand-in against the trip server stand-in: the upcoming and old
    /// trips, showing and hiding a traveller, the filter, a trip's details, cancelling and
    /// rebooking, dark mode and a failed load; then the rules they rest on.
    /// </summary>
    [Collection("Trip server")]
    public class TripJobsTests
    {
        private readonly TripServerFixture _server;

        public TripJobsTests(TripServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Only trip cards contain "| Från: |"; traveller chips and headers do not, so the result
        /// is the cards in screen order.
        /// </summary>
        private static List<string> TripRows(string screen)
        {
            return screen.Split('\n').Where(l => l.Contains("| Från: |")).ToList();
        }

        // The header colour of each trip card in the current page's list, as drawn.
        private static List<Color> CardHeaderColors()
        {
            // The walk assumes the page holds exactly one ListView and that each cell is a Frame
            // over a StackLayout whose first child is the header FlexLayout. Single throws if
            // there are zero or several lists, and a template with another shape makes a cast
            // throw.
            return OnMain(() =>
            {
                var list = Lists(Shell.Current.CurrentPage).Single();
                return list.TemplatedItems.Cast<ViewCell>()
                    .Select(c => ((FlexLayout)((StackLayout)((Frame)c.View).Content).Children[0]).BackgroundColor).ToList();
            });
        }

        private static IEnumerable<ListView> Lists(Element element)
        {
            // Depth-first search of logical children; it does not look inside a ListView it has
            // found.
            return element is ListView list ? new[] { list } : element.LogicalChildren.SelectMany(Lists);
        }

        // Counts the changes to the lists that the trips page binds that come off the main thread.
        private static Func<int> ChangesOffTheMainThread()
        {
            // The handlers capture count, and the returned function reads it at call time, so it
            // reports every change since this call. Device.IsInvokeRequired is true only off the
            // main thread.
            var count = 0;
            var trips = TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel;
            trips.FilteredTrips.CollectionChanged += (sender, e) => count += Device.IsInvokeRequired ? 1 : 0;
            trips.FilteredOldTrips.CollectionChanged += (sender, e) => count += Device.IsInvokeRequired ? 1 : 0;
            return () => count;
        }

        [Fact]
        public async Task UpcomingTripsOfTheTravellersAndPullToRefresh()
        {
            await _server.SignInAsync(TripServerFixture.Admin);
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                var screen = phone.Screen;

                // Traveller chips are tap-area lines with the {f00c} glyph, in the order Anna then
                // Olof.
                var chips = screen.Split('\n').Where(l => l.Contains("(tap area) | {f00c} |")).ToList();
                Assert.Equal(2, chips.Count);
                Assert.EndsWith("Anna Svensson", chips[0]);
                Assert.EndsWith("Olof Nilsson", chips[1]);
                // Picked up 20 minutes ago, so still upcoming; finished trips are not.
                Assert.Contains("Anna Svensson | Upphämtad | Från: | Sveavägen 10", screen);
                Assert.Contains("Olof Nilsson | {f274} | Bokad | Från: | Hornsgatan 100", screen);
                Assert.DoesNotContain("Genomförd", screen);
                // The Storgatan 3 trip (id 108) starts booked, from Sveavägen 10.
                Assert.Contains("| Bokad | Från: | Sveavägen 10 |", Row(screen, "Storgatan 3"));

                // The trip is cancelled on the server only, so only the pull can bring the change
                // onto the screen. The finally block rebooks it even if the pull throws; screen
                // still holds the view from before the rebooking.
                await _server.TripService.CancelTripAsync(108);
                try
                {
                    screen = phone.Run("pull");
                }
                finally
                {
                    await _server.TripService.ReScheduleTripAsync(108);
                }

                Assert.Contains("{f05e} | Avbokad", Row(screen, "Storgatan 3"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TappingATravellerHidesAndShowsTheirTripsOnBothLists()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // The counter starts before the taps, so it covers every list change they cause.
                var offMain = ChangesOffTheMainThread();
                // Anna is hidden on the upcoming list, the old list is opened (still hidden), Anna
                // is shown there, then the upcoming list is opened again.
                var hidden = phone.Run("tap Anna Svensson");
                var hiddenOld = phone.Run("tap Avslutade");
                var shownOld = phone.Run("tap Anna Svensson");
                var shown = phone.Run("tap Resor");
                // With a filter on, the filter runs again.
                phone.Run("tap {f0b0}");
                phone.Run("toggle Hornsgatan 100");
                phone.Run("tap Filtrera");
                var filteredHidden = phone.Run("tap Anna Svensson");

                // The chip's tick becomes a cross.
                Assert.EndsWith("Anna Svensson", Row(hidden, "(tap area) | {f00d} |"));
                Assert.All(TripRows(hidden), r => Assert.Contains("Olof Nilsson", r));
                // Needed because Assert.All passes on an empty list, which would also follow if
                // every trip were hidden.
                Assert.NotEmpty(TripRows(hidden));
                Assert.All(TripRows(hiddenOld), r => Assert.Contains("Olof Nilsson", r));
                Assert.Contains(TripRows(shownOld), r => r.Contains("Anna Svensson | {f058} | Genomförd"));
                Assert.Contains(TripRows(shown), r => r.Contains("Anna Svensson"));
                Assert.Contains("Rensa Filter", filteredHidden);
                Assert.NotEmpty(TripRows(filteredHidden));
                // Hiding Anna with a filter on keeps only Olof's booked trips from Hornsgatan 100,
                // so the filter ran again on what remained.
                Assert.All(TripRows(filteredHidden), r => Assert.Contains("Olof Nilsson | {f274} | Bokad | Från: | Hornsgatan 100", r));
                Assert.Equal(0, offMain());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void OldTripsAreTheFinishedOnes()
        {
            using (var phone = _server.LogIn(TripServerFixture.Viewer))
            {
                var screen = phone.Run("tap Avslutade");

                Assert.Contains("(//MyOldTripsPage)", screen);
                // Latest first; the trip picked up 20 minutes ago is not old yet.
                Assert.Equal(new[] { "Sent avbokad", "Ej genomförd", "Genomförd" },
                    TripRows(screen).Select(r => r.Split(" | ")[3]));
                Assert.DoesNotContain("Upphämtad", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void FilterShowsTheMatchingTripsAndItsSummaryThenClears()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                var offMain = ChangesOffTheMainThread();
                // Unfiltered card count; the filter summary states it as the total.
                var all = TripRows(phone.Screen).Count;
                Assert.Contains("Hornsgatan 100: [ ]", phone.Run("tap {f0b0}"));
                phone.Run("toggle Hornsgatan 100");
                var week = DateTime.Today.AddDays(7);
                // Only the end date is typed; the summary shows today as the start.
                phone.Run("type Till datum " + week.ToString("yyyy-MM-dd"));
                var filtered = phone.Run("tap Filtrera");
                var cleared = phone.Run("tap Rensa Filter");
                // A time span that ends before it starts matches nothing.
                phone.Run("tap {f0b0}");
                phone.Run("type Från klockan 23:00");
                phone.Run("type Till klockan 01:00");
                var nothing = phone.Run("tap Filtrera");
                // Dismissing the empty-result popup brings back every card, so the impossible
                // filter was not kept.
                var afterNothing = phone.Run("tap Ok");

                // Olof's trips from Hornsgatan 100 within the coming week: the one in two days.
                Assert.Contains("Hornsgatan 100 : " + DateTime.Today.ToString("yyyy:MM:dd") + " - " + week.ToString("yyyy:MM:dd")
                    + " : | visar 1 av " + all + " resor | Rensa Filter", filtered);
                Assert.Contains("Olof Nilsson | {f274} | Bokad | Från: | Hornsgatan 100", Assert.Single(TripRows(filtered)));
                Assert.DoesNotContain("visar", cleared);
                Assert.Equal(all, TripRows(cleared).Count);
                Assert.Contains("Filtrera resor", nothing);
                Assert.Contains("Inga resor hittades vid filtreringen", nothing);
                Assert.Equal(all, TripRows(afterNothing).Count);
                Assert.Equal(0, offMain());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TappingATripShowsItsDetails()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // The card: date | traveller | icon | state | Från: | street | time | Till: | street | time.
                var card = Row(phone.Screen, "Solnavägen 1").Split("] ", 2)[1].Split(" | ");
                var screen = phone.Run("tap Solnavägen 1");

                Assert.Contains("(//MyTripsPage/TripDetailPage)", screen);
                var expected = new[]
                {
                    card[0], "Anna Svensson", "Bokad", "Från", "Sveavägen 10", "Stockholm", "Hämtning: " + card[6], "Beställd tid: ", "Till",
                    "Solnavägen 1", "Solna", "Framme: " + card[9], "Fordon", "Rullstolsbil", "Bil: 351", "Förare: Johan Ek",
                    "Extra tjänster", "Rullstol", "Övrig information", "Behöver hjälp till dörren", "Avboka resan: off",
                };
                // Each text is searched from where the previous match began, so the detail page
                // must show them in this order.
                var at = 0;
                foreach (var text in expected)
                {
                    var found = screen.IndexOf(text, at, StringComparison.Ordinal);
                    Assert.True(found >= 0, text + " missing or out of order in:\n" + screen);
                    at = found;
                }
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task CancellingAndRebookingATrip()
        {
            await _server.SignInAsync(TripServerFixture.Admin);
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // Counts Shell navigations raised off the main thread during the cancel and
                // rebook.
                var navigatingOffMain = 0;
                ((Shell)phone.App.MainPage).Navigating += (sender, e) => navigatingOffMain += Device.IsInvokeRequired ? 1 : 0;
                phone.Run("tap Storgatan 3");
                var asked = phone.Run("toggle Avboka resan");
                // Cancelling is asynchronous, so "tap Ja!" is repeated until the list page is
                // current and the card shows it cancelled. The leading spaces and newline match
                // the list page's own line, not the "(//MyTripsPage/TripDetailPage)" path.
                var listAfterCancel = Until(phone, "tap Ja!", s => s.Contains("  (//MyTripsPage)\n") && Row(s, "Storgatan 3").Contains("Avbokad"));
                var cancelled = await _server.TripService.GetTripAsync(108);
                phone.Run("tap Storgatan 3");
                var askedAgain = phone.Run("toggle Avboka resan");
                // The same switch now offers rebooking; the test ends with trip 108 booked again
                // as it found it.
                var listAfterRebook = Until(phone, "tap Ja!", s => s.Contains("  (//MyTripsPage)\n") && Row(s, "Storgatan 3").Contains("| Bokad |"));
                var rebooked = await _server.TripService.GetTripAsync(108);

                Assert.Contains("Är du helt säker på att du vill avboka?", asked);
                Assert.Contains("  (//MyTripsPage)\n", listAfterCancel);
                Assert.Contains("Avbokad", Row(listAfterCancel, "Storgatan 3"));
                Assert.True(cancelled.isCancelled);
                Assert.Contains("boka på resan igen?", askedAgain);
                Assert.Contains("| Bokad |", Row(listAfterRebook, "Storgatan 3"));
                Assert.False(rebooked.isCancelled);
                Assert.Equal(0, navigatingOffMain);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task ServerRefusingTheCancelIsShownAndTheTripStays()
        {
            await _server.SignInAsync(TripServerFixture.Admin);
            // The phone is logged in as Viewer, who may not cancel for this traveller, so the
            // server refuses.
            using (var phone = _server.LogIn(TripServerFixture.Viewer))
            {
                phone.Run("tap Storgatan 3");
                phone.Run("toggle Avboka resan");
                // Repeats the confirm until the error popup lies over the list page.
                var screen = Until(phone, "tap Ja!", s => s.Contains("(popup over //MyTripsPage)"));
                var after = phone.Run("tap Ok");

                Assert.Contains("Något har gått fel", screen);
                Assert.Contains("Du får inte boka av eller boka på resor åt den här resenären.", screen);
                Assert.Contains("| Bokad |", Row(after, "Storgatan 3"));
                // The server still has the trip booked.
                Assert.False((await _server.TripService.GetTripAsync(108)).isCancelled);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void DarkModeRecoloursTheTripCards()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                var light = CardHeaderColors();
                phone.Run("tap Avslutade");
                var lightOld = CardHeaderColors();
                phone.Run("theme dark");
                // Every header is read again after the theme change on the same page, then again
                // on the upcoming list.
                var darkOld = CardHeaderColors();
                phone.Run("tap Resor");
                var dark = CardHeaderColors();

                Assert.Contains(Color.FromHex("#D7F2E3"), light);
                Assert.Contains(Color.FromHex("#F7DEE4"), light);
                // Equal counts with one uniform dark colour show that every card header was
                // recoloured, not just some.
                Assert.Equal(light.Count, dark.Count);
                Assert.All(dark, c => Assert.Equal(Color.FromHex("#24465E"), c));
                Assert.Contains(Color.FromHex("#D7F2E3"), lightOld);
                Assert.Equal(lightOld.Count, darkOld.Count);
                Assert.All(darkOld, c => Assert.Equal(Color.FromHex("#24465E"), c));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task ServerRefusingTheTripsShowsTheErrorAndLogsOut()
        {
            using (var phone = _server.LogIn(TripServerFixture.Viewer))
            {
                // The server refuses a token that has run out.
                var expired = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url("{\"email\":\"" + TripServerFixture.Viewer + "\",\"exp\":"
                    + DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds() + "}") + ".";
                // Stored where the app reads the token, so the next pull sends it.
                await TelteRex.Platform.Startup.ServiceProvider.GetService<IUserSettings>().ApiToken.Set(expired);

                var error = phone.Run("pull");
                var after = phone.Run("tap Ok");

                Assert.Contains("Något har gått fel", error);
                Assert.Contains("Inloggningen har gått ut.", error);
                Assert.Contains("(//LoginPage)", after);
                Assert.Empty(phone.Crashes);
            }
        }

        private static string Base64Url(string json)
        {
            // Standard Base64, made URL-safe: padding is stripped, '+' becomes '-' and '/' becomes
            // '_', so "ab+/==" would become "ab-_".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // A trips view model holding these trips of one shown traveller, and a run of its filter
        // that gives the ids shown and the count text.
        private static (MyTripsViewModel, Func<string>) FilterOf(List<Trip> trips)
        {
            // View models are created on the main thread through OnMain.
            var viewModel = OnMain(() => new MyTripsViewModel());
            // One traveller, id 1, with showTrips on, so the traveller filter hides none of the
            // trips.
            var traveler = new TravelerViewModel(new Traveler { id = 1, givenName = "Anna", showTrips = true });
            viewModel.Travelers.Add(traveler);
            trips.ForEach(t => t.traveler = traveler);
            viewModel.trips = trips;
            Func<string> run = () =>
            {
                // FilterTrips runs on the main thread and is waited for. The result reads, for
                // example, "1,3 visar 2 av 4 resor": shown ids, a space, then NOfTripsShown.
                OnMain(() => viewModel.FilterTrips()).Wait();
                return string.Join(",", viewModel.FilteredTrips.Select(t => t.id)) + " " + viewModel.NOfTripsShown;
            };
            return (viewModel, run);
        }

        private static Trip TripAt(int id, DateTime pickup, string from, string to)
        {
            return new Trip
            {
                id = id, travelerId = 1, pickupDateTime = pickup, dropOffDateTime = pickup.AddMinutes(30),
                pickup = new Pickup { street = from }, dropOff = new Dropoff { street = to },
                currentState = new TripState { stateDescription = "Bokad" },
            };
        }

        [Fact]
        public void FilterRulesDaysWeeksTimesAndAddresses()
        {
            _server.NewDevice();
            // The app is started although the view models are driven directly, and its Crashes are
            // checked at the end.
            using (var phone = _server.StartApp())
            {
                // Trips in ISO weeks 24 (even) and 25 (odd) of next year, and one picked up two
                // hours ago, which the filter does not count.
                var monday = ISOWeek.ToDateTime(DateTime.Today.Year + 1, 24, DayOfWeek.Monday);
                var (filter, run) = FilterOf(new List<Trip>
                {
                    TripAt(1, monday.AddHours(8), "Alfa", "Gamma"),
                    TripAt(2, monday.AddHours(10), "Gamma", "Gamma"),
                    TripAt(3, monday.AddDays(6).AddHours(9), "Gamma", "Beta"),
                    TripAt(4, monday.AddDays(7).AddHours(8.5), "Gamma", "Gamma"),
                    TripAt(5, DateTime.Now.AddHours(-2), "Alfa", "Beta"),
                });
                filter.daysToFilter = new List<int> { 7 };
                // Day 7 picks Sunday, so only trip 3. The total is 4 because trip 5, already
                // picked up, is not counted.
                Assert.Equal("3 visar 1 av 4 resor", run());
                Assert.Equal("Sön : ", filter.AllFilterShown);
                filter.daysToFilter = new List<int> { 1 };
                // Day 1 picks Monday: trips 1 and 2 in week 24 and trip 4 in week 25.
                Assert.Equal("1,2,4 visar 3 av 4 resor", run());
                filter.daysToFilter = new List<int>();

                filter.OddWeeks = true;
                // Odd weeks keep only trip 4 (week 25); even weeks keep 1, 2 and 3 (week 24).
                Assert.Equal("4 visar 1 av 4 resor", run());
                filter.OddWeeks = false;
                filter.EvenWeeks = true;
                Assert.Equal("1,2,3 visar 3 av 4 resor", run());
                filter.EvenWeeks = false;

                // From 08:00 up to, not including, 10:00.
                filter.StartTimeFilter = TimeSpan.FromHours(8);
                filter.EndTimeFilter = TimeSpan.FromHours(10);
                // Trip 1 at 08:00, trip 3 at 09:00 and trip 4 at 08:30 are kept; trip 2 at exactly
                // 10:00 is not, since the end is excluded.
                Assert.Equal("1,3,4 visar 3 av 4 resor", run());
                Assert.Equal("08:00 - 10:00 : ", filter.AllFilterShown);
                filter.StartTimeFilter = filter.EndTimeFilter = TimeSpan.Zero;

                // A chosen address matches the pickup or the drop-off. An address is chosen once
                // even when two check boxes (an earlier popup's too) report the same item.
                filter.AddressListFilter = new List<string>();
                var alfa = new AddressItem { Address = "Alfa", IsChecked = true };
                var beta = new AddressItem { Address = "Beta", IsChecked = true };
                var gamma = new AddressItem { Address = "Gamma", IsChecked = true };
                // Alfa and Beta are each clicked twice but are added once.
                foreach (var item in new[] { alfa, alfa, beta, gamma, beta })
                {
                    filter.AddressClickedCommand.Execute(item);
                }
                gamma.IsChecked = false;
                // A click on an unchecked item removes its address, so Gamma leaves the list.
                filter.AddressClickedCommand.Execute(gamma);
                Assert.Equal(new[] { "Alfa", "Beta" }, filter.AddressListFilter);
                // Trip 1 leaves from Alfa and trip 3 goes to Beta; trips 2 and 4 touch only Gamma,
                // and trip 5 is never counted.
                Assert.Equal("1,3 visar 2 av 4 resor", run());
                Assert.Equal("Alfa,Beta : ", filter.AllFilterShown);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void CancelSwitchWindowsAvbrytAndAfterTheMap()
        {
            using (var phone = _server.LogIn(TripServerFixture.Admin))
            {
                // Picked up already: the switch is off limits.
                var started = phone.Run("tap Upphämtad");
                Assert.Contains("Avboka resan: off (disabled)", started);
                Assert.Contains("Resan kan inte längre ändras", started);
                phone.Run("back");

                // A cancelled trip three days ahead: in the cancel colour, and it may be rebooked.
                var cancelled = phone.Run("tap Odengatan 60");
                Assert.Contains("Avboka resan: on\n", cancelled);
                Assert.DoesNotContain("Resan kan inte längre ändras", cancelled);
                // The first child of the detail page's scrolled StackLayout takes the cancel
                // colour that the card headers use.
                Assert.Equal(Color.FromHex("#F7DEE4"), OnMain(() => ((StackLayout)((ScrollView)((ContentPage)Shell.Current.CurrentPage).Content).Content).Children[0].BackgroundColor));
                phone.Run("back");

                // After the map and back the switch asks again, and Avbryt puts it back.
                phone.Run("tap Bil på väg");
                Assert.Contains("(//MyTripsPage/TripDetailPage/MapPage)", phone.Run("tap Visa karta"));
                phone.Run("back");
                Assert.Contains("Är du helt säker på att du vill avboka?", phone.Run("toggle Avboka resan"));
                // Avbryt turns the switch back off, and the trip stays as it was.
                var afterAvbryt = phone.Run("tap Avbryt");
                Assert.Contains("Avboka resan: off", afterAvbryt);
                Assert.Contains("Bil på väg", afterAvbryt);
                phone.Run("back");

                // After the map's warning, too.
                phone.Run("tap Storgatan 3");
                // Tapping "Visa karta" for this trip shows a warning instead of the map; the
                // switch must still ask afterwards.
                Assert.Contains("Resan ligger inte inom godkänt tidsintervall", phone.Run("tap Visa karta"));
                phone.Run("tap Ok");
                Assert.Contains("Är du helt säker på att du vill avboka?", phone.Run("toggle Avboka resan"));
                Assert.Contains("Avboka resan: off", phone.Run("tap Avbryt"));

                var detail = OnMain(() => new TripDetailViewModel());
                // Sets a trip pickupHours ahead, with isTripCanceled matching the trip, then waits
                // for the confirmation popup. It captures the screen and then goes back to close
                // the popup.
                string Ask(double hoursAhead, bool cancelled)
                {
                    OnMain(() =>
                    {
                        detail.trip = new Trip
                        {
                            pickupDateTime = DateTime.Now.AddHours(hoursAhead), isCancelled = cancelled,
                            currentState = new TripState { stateDescription = cancelled ? "Avbokad" : "Bokad" },
                        };
                        detail.isTripCanceled = cancelled;
                        return detail.PopUpConfirmation();
                    }).Wait();
                    var screen = phone.Screen;
                    phone.Run("back");
                    return screen;
                }

                // A cancelled trip is rebooked only with three hours or more to its pickup.
                Assert.Contains("Resan går ej att boka på", Ask(2.9, true));
                Assert.Contains("boka på resan igen?", Ask(3.1, true));
                // A booked trip can still be cancelled half an hour before pickup.
                Assert.Contains("Är du helt säker på att du vill avboka?", Ask(0.5, false));
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
