using System;
using System.IO;
using System.Linq;
using System.Threading;
using PhoneStandIn;
using Xamarin.Essentials;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// The flyout menu and its extras, the tabbed trips page, the infinite-scroll trips page, the
    /// full-page filter and the test tab page in the phone stand-in against the trip
    /// server stand-in.
    /// </summary>
    [Collection("Trip server")]
    public class MenuAndTripPagesTests
    {
        private readonly TripServerFixture _server;

        public MenuAndTripPagesTests(TripServerFixture server)
        {
            _server = server;
        }

        // A new phone that shows its login page, which may come slowly on a busy machine.
        private Phone Start()
        {
            _server.NewDevice();
            var phone = _server.StartApp(TripServerFixture.Admin);
            for (var tries = 0; tries < 20 && !phone.Screen.Contains("] Login"); tries++)
            {
                phone.Run("wait 0.5");
            }
            return phone;
        }

        // A new phone whose user has tapped Login and landed on the upcoming trips.
        private Phone LogIn()
        {
            var phone = Start();
            var screen = phone.Run("tap Login");
            Assert.True(screen.Contains("(//MyTripsPage)"), screen);
            return phone;
        }

        // The trip cards of a screen: every card shows where it goes from and to.
        private static string[] TripRows(string screen)
        {
            return screen.Split('\n').Where(l => l.Contains("{f061}") || l.Contains("| Från: |")).ToArray();
        }

        // What the phone printed (browser, screen reader) while the command ran and until
        // `expected` showed, for at most five seconds.
        private static string Printed(Phone phone, string command, string expected)
        {
            var before = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                phone.Run(command);
                for (var i = 0; i < 50 && !printed.ToString().Contains(expected); i++)
                {
                    Thread.Sleep(100);
                }
                return printed.ToString();
            }
            finally
            {
                Console.SetOut(before);
            }
        }

        [Fact]
        public void MenuItemsOpenTheirPagesInTheBrowser()
        {
            using (var phone = LogIn())
            {
                var terms = Printed(phone, "menu Användarvillkor", "[browser]");
                var policy = Printed(phone, "menu Integritetspolicy", "[browser]");
                var help = Printed(phone, "menu Hjälp", "[browser]");
                var deviation = Printed(phone, "menu Synpunkter och reklamation", "[browser]");

                Assert.Contains("[browser] opens https://resor.travel.example/terms-of-use", terms);
                // The user policy item opens the terms of use page too, as the code says.
                Assert.Contains("[browser] opens https://resor.travel.example/terms-of-use", policy);
                Assert.Contains("[browser] opens https://resor.travel.example/help", help);
                Assert.Contains("[browser] opens https://travel.example/kontakta-oss/synpunkter-och-reklamation/", deviation);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void MenuButtonOpensTheMenuWithItsScreenReaderMessageAndVersionFooter()
        {
            using (var phone = Start())
            {
                var closed = phone.Run("menu");
                var trips = phone.Run("tap Login");
                var spoken = Printed(phone, "menu", "[screen reader]");
                var menu = phone.Screen;

                // The login page keeps the menu closed and shows no menu button.
                Assert.Contains("this page keeps the menu closed", closed);
                Assert.DoesNotContain("menu:", closed);
                Assert.Contains("menu: {f0c9} (Veldebex meny: Tryck här för att se menyn)", trips);
                Assert.Contains("[screen reader]  nu öppnas menyn", spoken);
                Assert.Contains("# Menu", menu);
                Assert.Contains("Version:\n" + AppInfo.Version + "\nBuild:\n" + AppInfo.BuildString, menu.Replace("\r", ""));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TabbedTripsPageShowsTheUpcomingAndTheFinishedTrips()
        {
            using (var phone = LogIn())
            {
                var upcoming = TripRows(phone.Screen);
                var tabs = phone.Run("go MyTripsTabPage");
                // The finished trips load when their tab is chosen; the Shell's tab shows them too.
                var oldTab = phone.Run("tap Avslutade");
                phone.Run("back");
                var old = TripRows(phone.Run("tap Avslutade"));

                Assert.Contains("# VeldeBex  (//MyTripsPage/MyTripsTabPage)", tabs);
                Assert.NotEmpty(upcoming);
                Assert.Equal(upcoming.Length, TripRows(tabs).Length);
                Assert.Contains("Olof Nilsson | Bokad | {f1ba} | {f061} | Hornsgatan 100", tabs);
                Assert.Contains("# Avslutade", oldTab);
                Assert.NotEmpty(old);
                Assert.Equal(old.Length, TripRows(oldTab).Length);
                Assert.Contains("Anna Svensson | Genomförd |", oldTab);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void InfiniteScrollPageShowsEachUpcomingTripOnceAndReloads()
        {
            using (var phone = LogIn())
            {
                var upcoming = TripRows(phone.Screen).Length;
                // The phone shows every row, so the list has been scrolled to its end.
                var list = TripRows(phone.Run("go MyTripFilterPage"));
                var reloaded = TripRows(phone.Run("tap Reload"));

                Assert.NotEmpty(list);
                Assert.Equal(upcoming, list.Length);
                Assert.Equal(list.Length, list.Select(r => r.Split("] ", 2)[1]).Distinct().Count());
                Assert.Equal(list.Length, reloaded.Length);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void FilterPageFiltersTheUpcomingTrips()
        {
            using (var phone = LogIn())
            {
                var all = TripRows(phone.Screen).Length;
                var page = phone.Run("go FilterPage");
                phone.Run("toggle Hornsgatan 100");
                phone.Run("tap Filtrera");
                var filtered = phone.Run("back");

                Assert.Contains("Hornsgatan 100: [ ]", page);
                Assert.Contains("Måndag: [ ]", page);
                // Olof's two trips from Hornsgatan 100.
                Assert.Contains("Hornsgatan 100 : | visar 2 av " + all + " resor | Rensa Filter", filtered);
                Assert.All(TripRows(filtered), r => Assert.Contains("Olof Nilsson", r));
                Assert.Equal(2, TripRows(filtered).Length);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TestTabPageShowsItsText()
        {
            using (var phone = LogIn())
            {
                var screen = phone.Run("go TestTabPage");

                Assert.Contains("(//MyTripsPage/TestTabPage)", screen);
                Assert.Contains("Welcome to Xamarin.Forms!", screen);
            }
        }
    }
}
