using System;
using System.Linq;
using System.Threading.Tasks;
using PhoneStandIn;
using TelteRex.Models.Permissions;
using TelteRex.Models.Users;
using Xunit;

using static TelteRex.Tests.PhoneScreens;

namespace TelteRex.Tests
{
    /// <summary>
    /// The administration jobs as a user does them in the app: the travellers one administers, adding,
    /// editing and removing their users, "Min sida" and back on the admin pages. What a test adds at
    /// the server it removes again, so the seeded users stay as the other tests expect them.
    /// </summary>
    [Collection("Trip server")]
    public class AdministrationJobsTests
    {
        /// <summary>Administers traveller 3 (Sara).</summary>
        private const string SaraAdmin = "karin.holm@example.com";
        /// <summary>
        /// The screen shows the page path in parentheses, and the closing parenthesis here matches
        /// only when the users page is on top. Deeper paths such as
        /// "(//AdminTravelerPage/AdminTravelerUsersPage/AdminEditUserPage)" don't match it.
        /// </summary>
        private const string UsersPage = "(//AdminTravelerPage/AdminTravelerUsersPage)";

        /// <summary>
        /// The collection fixture, shared by every test in the collection, so server state one test
        /// leaves is seen by the next.
        /// </summary>
        private readonly TripServerFixture _server;

        public AdministrationJobsTests(TripServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The app on a new phone, signed in as email, on the users page of the traveller once it
        /// lists the user shown.
        /// </summary>
        private Phone AtUsersOf(string email, string traveler, string shown)
        {
            // The app is started on a NewDevice, as in every test here that starts one.
            _server.NewDevice();
            var phone = _server.StartApp(email);
            Until(phone, "tap Login", "(//MyTripsPage)");
            // The travellers list numbers its entries, so this waits until the given traveller is
            // entry 1.
            Until(phone, "menu Hantera Resenärer", "[1] " + traveler);
            Until(phone, "tap " + traveler, shown);
            return phone;
        }

        /// <summary>
        /// Returns the first line of a screen that starts with the given text, without trailing
        /// white space, or null when no line does. For example, a screen line "[1] skriv in namn:"
        /// followed by spaces gives "[1] skriv in namn:".
        /// </summary>
        private static string Line(string screen, string start)
        {
            return screen.Split(Environment.NewLine).FirstOrDefault(l => l.StartsWith(start))?.TrimEnd();
        }

        /// <summary>
        /// A user the admin adds at the server, as the app's add job does, for a test to work on.
        /// </summary>
        private async Task<int> AddAsync(string token, int organizationId, string name, string email)
        {
            // The collection initializer adds permission 1 to the payload's list. The tests pair
            // that id with "Se resor", the right each new user starts with.
            var added = await _server.AdministrationService.AddUserAsync(token, new UserPayloadAdd { displayName = name, signInEmail = email },
                new PermissionPayloadSend { OrganizationId = organizationId, permissionIds = { 1 } });
            return added.userId;
        }

        private async Task<User> MemberAsync(string token, int organizationId, string email)
        {
            // Looks the e-mail up among the organization's users, ignoring case. Gives null when
            // nobody has it, and throws if two users share it.
            return (await _server.AdministrationService.GetOrganizationAsync(token, organizationId)).users
                .SingleOrDefault(u => string.Equals(u.signInEmail, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Removing through MemberAsync makes a missing user a no-op. The finally blocks can then
        /// clean up whether the app removed, renamed or never created the user.
        /// </summary>
        private async Task RemoveAsync(string token, int organizationId, string email)
        {
            var member = await MemberAsync(token, organizationId, email);
            if (member != null)
            {
                await _server.AdministrationService.RemoveUserAsync(token, member.id, organizationId);
            }
        }

        [Fact]
        public void TravelersListShowsThoseTheUserAdministersAndOpensTheirUsers()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Admin))
            {
                Until(phone, "tap Login", "(//MyTripsPage)");
                // The Admin account lists Anna Svensson first and, as asserted below, not Olof
                // Nilsson.
                var list = Until(phone, "menu Hantera Resenärer", "[1] Anna Svensson");
                var users = Until(phone, "tap Anna Svensson", "Erik Berg");

                Assert.Contains("Välj resenär för att hantera användare och behörigheter", list);
                Assert.DoesNotContain("Olof Nilsson", list);
                Assert.Contains(UsersPage, users);
                Assert.Contains("Användare som kan se resor för Anna Svensson", users);
                Assert.Contains("Maria Lind", users);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void UserWhoAdministersNobodySeesAnEmptyList()
        {
            _server.NewDevice();
            using (var phone = _server.StartApp(TripServerFixture.Viewer))
            {
                Until(phone, "tap Login", "(//MyTripsPage)");
                // The page is awaited by its path, since an empty list has no "[1]" entry to wait
                // for. The wait then gives the list time to fill before the check that it stayed
                // empty.
                Until(phone, "menu Hantera Resenärer", "(//AdminTravelerPage)");
                var list = phone.Run("wait 2");

                Assert.Contains("Välj resenär för att hantera användare och behörigheter", list);
                Assert.DoesNotContain("[1]", list);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task AddingAnUnknownEmailCreatesTheUserWithTheChosenPermissions()
        {
            // The token is taken before the app runs, so the finally block can remove the new user
            // even when an assertion fails.
            var token = await _server.SignInAsync(TripServerFixture.Admin);
            try
            {
                using (var phone = AtUsersOf(TripServerFixture.Admin, "Anna Svensson", "Erik Berg"))
                {
                    phone.Run("tap + Lägg till användare");
                    phone.Run("type 1 lisa.ny@example.com");
                    // The text ends in ")" so it matches only once the name page is the top page.
                    var named = Until(phone, "tap Nästa", "AdminSetUserPage)");
                    phone.Run("type 1 Lisa Ny");
                    phone.Run("toggle Av/Påboka");
                    var check = phone.Run("tap Nästa");
                    // The predicate waits for both the users page and the new name, because the
                    // page can show before the list reloads.
                    var saved = Until(phone, "tap Spara", screen => screen.Contains(UsersPage) && screen.Contains("Lisa Ny"));

                    // For an unknown e-mail the name field is empty, unlike the known-e-mail case
                    // below where it holds "Erik Berg".
                    Assert.Equal("[1] skriv in namn:", Line(named, "[1]"));
                    Assert.Contains("Kontrollera uppgifter", check);
                    Assert.Contains("lisa.ny@example.com", check);
                    Assert.Contains("Se resor, Av/Påboka", check);
                    Assert.Contains(UsersPage, saved);
                    Assert.Empty(phone.Crashes);
                }

                Assert.Equal("Lisa Ny", (await MemberAsync(token, 1, "lisa.ny@example.com")).displayName);
                var granted = await _server.AdministrationService.GetPermissionOrganizationAsync(await _server.SignInAsync("lisa.ny@example.com"));
                // Permission 1 from the start plus 2 from toggling Av/Påboka gives [1, 2] for
                // organization 1.
                Assert.Equal(new[] { 1, 2 }, granted.organizations.Single(o => o.OrganizationId == 1).permissionIds);
            }
            finally
            {
                await RemoveAsync(token, 1, "lisa.ny@example.com");
            }
        }

        [Fact]
        public async Task AddingAKnownEmailBringsThatUserAlong()
        {
            // Signs in as Sara's administrator, since the user is added to traveller 3 and cleaned
            // up there.
            var token = await _server.SignInAsync(SaraAdmin);
            try
            {
                using (var phone = AtUsersOf(SaraAdmin, "Sara Ek", "Karin Holm"))
                {
                    phone.Run("tap + Lägg till användare");
                    phone.Run("type 1 erik.berg@example.com");
                    var named = Until(phone, "tap Nästa", "AdminSetUserPage)");
                    phone.Run("toggle Administrera");
                    var check = phone.Run("tap Nästa");
                    var saved = Until(phone, "tap Spara", screen => screen.Contains(UsersPage) && screen.Contains("Erik Berg"));

                    // A known e-mail fills the name in from the server, so the test types no name.
                    Assert.Equal("[1] skriv in namn: Erik Berg", Line(named, "[1]"));
                    Assert.Contains("Se resor, Administrera", check);
                    Assert.Contains("Användare som kan se resor för Sara Ek", saved);
                    Assert.Empty(phone.Crashes);
                }

                // The seeded user 2, not a new one, now with the chosen rights for Sara.
                Assert.Equal(2, (await MemberAsync(token, 3, TripServerFixture.Viewer)).id);
                var granted = await _server.AdministrationService.GetPermissionOrganizationAsync(await _server.SignInAsync(TripServerFixture.Viewer));
                // The toggled Administrera right shows as id 3, next to the starting 1.
                Assert.Equal(new[] { 1, 3 }, granted.organizations.Single(o => o.OrganizationId == 3).permissionIds);
            }
            finally
            {
                await RemoveAsync(token, 3, TripServerFixture.Viewer);
            }
        }

        [Fact]
        public async Task EditUserThenResetTheirPhone()
        {
            var token = await _server.SignInAsync(TripServerFixture.Admin);
            // The user is added before the app starts, so the users list already holds Pelle Ny
            // when AtUsersOf waits for him.
            await AddAsync(token, 1, "Pelle Ny", "pelle.ny@example.com");
            try
            {
                using (var phone = AtUsersOf(TripServerFixture.Admin, "Anna Svensson", "Pelle Ny"))
                {
                    var edit = phone.Run("tap Pelle Ny");
                    phone.Run("type 1 Pelle Nyström");
                    phone.Run("type 2 pelle.nystrom@example.com");
                    var saved = Until(phone, "tap Spara", UsersPage);
                    phone.Run("tap Pelle Nyström");
                    var reset = Until(phone, "tap Nollställ telefonnummer", "Telefonnumret");

                    Assert.Contains("Redigera användare", edit);
                    Assert.Contains("Telefonnumret är nollställt", reset);
                    Assert.Empty(phone.Crashes);
                }

                // The user is looked up by the new e-mail, which shows that the app saved both
                // fields.
                var user = await _server.AdministrationService.GetUserAsync(token, "pelle.nystrom@example.com");
                Assert.Equal("Pelle Nyström", user.displayName);
            }
            finally
            {
                // Cleanup uses the edited e-mail, the one the user has after a successful save.
                await RemoveAsync(token, 1, "pelle.nystrom@example.com");
            }
        }

        [Fact]
        public async Task RemoveUserFromTheTraveler()
        {
            var token = await _server.SignInAsync(TripServerFixture.Admin);
            await AddAsync(token, 1, "Rut Ny", "rut.ny@example.com");
            try
            {
                using (var phone = AtUsersOf(TripServerFixture.Admin, "Anna Svensson", "Rut Ny"))
                {
                    phone.Run("tap Rut Ny");
                    var ask = phone.Run("tap Ta bort användare");
                    // The predicate waits until the list has reloaded without Rut Ny, not just
                    // until the users page is back.
                    var removed = Until(phone, "tap Ta bort", screen => screen.Contains(UsersPage) && !screen.Contains("Rut Ny"));

                    Assert.Contains("Vill du ta bort Rut Ny från Anna Svensson?", ask);
                    Assert.Contains("Erik Berg", removed);
                    Assert.DoesNotContain("Rut Ny", removed);
                    Assert.Empty(phone.Crashes);
                }

                Assert.Null(await MemberAsync(token, 1, "rut.ny@example.com"));
            }
            finally
            {
                // Once the app has removed her, MemberAsync finds nobody and this call does
                // nothing.
                await RemoveAsync(token, 1, "rut.ny@example.com");
            }
        }

        [Fact]
        public async Task MyPageEditsTheSignedInUserAndResetsTheirPhone()
        {
            // A user who administers nobody, so the server finds them only by their own e-mail.
            var token = await _server.SignInAsync(TripServerFixture.Admin);
            // The new user is only a member of organization 1 and administers no traveller.
            await AddAsync(token, 1, "Mia Min", "mia.min@example.com");
            try
            {
                _server.NewDevice();
                using (var phone = _server.StartApp("mia.min@example.com"))
                {
                    Until(phone, "tap Login", "(//MyTripsPage)");
                    // Waits until field 1 is no longer the bare "[1] skriv in epost:", which means
                    // the page has loaded the signed-in user.
                    var mine = Until(phone, "menu Min sida", screen => Line(screen, "[1]") != "[1] skriv in epost:");
                    phone.Run("type 1 Mia Minsson");
                    phone.Run("type 2 mia.minsson@example.com");
                    // The save answers with a dialog containing "sparat", closed with "tap ok"
                    // before the reset.
                    var saved = Until(phone, "tap Spara", "sparat");
                    phone.Run("tap ok");
                    var reset = Until(phone, "tap Nollställ telefonnummer", "Telefonnumret");
                    phone.Run("tap ok");
                    // Leaving and reopening Min sida makes the page load the user again, so the
                    // checks below see what the server kept rather than what was typed.
                    Until(phone, "menu Mina resor", "(//MyTripsPage)");
                    Until(phone, "menu Min sida", "(//AdminSettingsUserPage)");
                    var again = phone.Run("wait 1");

                    Assert.Equal("[1] skriv in epost: Mia Min", Line(mine, "[1]"));
                    Assert.Contains("sparat", saved);
                    Assert.Contains("Telefonnumret är nollställt", reset);
                    // Looked up by the saved e-mail, so still the server's user.
                    Assert.Equal("[1] skriv in epost: Mia Minsson", Line(again, "[1]"));
                    Assert.Equal("[2] skriv in epost: mia.minsson@example.com", Line(again, "[2]"));
                    Assert.Empty(phone.Crashes);
                }

                Assert.Equal("Mia Minsson", (await MemberAsync(token, 1, "mia.minsson@example.com")).displayName);
            }
            finally
            {
                // Both e-mails are removed because the test may stop before or after the save took
                // effect.
                await RemoveAsync(token, 1, "mia.minsson@example.com");
                await RemoveAsync(token, 1, "mia.min@example.com");
            }
        }

        [Fact]
        public async Task AnswersTheServerRefusesAreReported()
        {
            var token = await _server.SignInAsync(TripServerFixture.Admin);
            // The id is kept so the server can remove this user while the phone still shows them.
            var staleId = await AddAsync(token, 1, "Stina Gammal", "stina.gammal@example.com");
            try
            {
                using (var phone = AtUsersOf(TripServerFixture.Admin, "Anna Svensson", "Stina Gammal"))
                {
                    // No e-mail: the server refuses to add the user.
                    phone.Run("tap + Lägg till användare");
                    Until(phone, "tap Nästa", "AdminSetUserPage)");
                    phone.Run("type 1 Utan Epost");
                    phone.Run("tap Nästa");
                    // Saving a user with no e-mail ends in the popup "Något har gått fel", shown
                    // over the check page as the assertion below expects.
                    var notAdded = Until(phone, "tap Spara", "Något har gått fel");
                    // Four backs close the popup and step from the check page to the name page,
                    // from the name page to the e-mail page, and from the e-mail page to the users
                    // list.
                    phone.Run("back");
                    phone.Run("back");
                    phone.Run("back");
                    Until(phone, "back", "Stina Gammal");

                    // Another phone removes the user while this one shows them.
                    phone.Run("tap Stina Gammal");
                    // After this removal the reset, save and remove below all act on a user the
                    // server no longer has.
                    Assert.Equal("ok", await _server.AdministrationService.RemoveUserAsync(token, staleId, 1));
                    var notReset = Until(phone, "tap Nollställ telefonnummer", "Telefonnumret");
                    phone.Run("tap ok");
                    var notSaved = Until(phone, "tap Spara", "Något har gått fel");
                    phone.Run("back");
                    phone.Run("tap Ta bort användare");
                    var notRemoved = Until(phone, "tap Ta bort", "Något har gått fel");
                    // The popups are the phone's, not the app's: the next app would start under this one.
                    phone.Run("back");

                    Assert.Contains("(popup over //AdminTravelerPage/AdminTravelerUsersPage/AdminTravelerEmailPage/AdminSetUserPage/AdminControlUserPage)", notAdded);
                    Assert.Contains("Telefonnumret kunde inte nollställas", notReset);
                    Assert.Contains("(popup over Användare)", notSaved);
                    Assert.Contains("Användaren kunde inte tas bort", notRemoved);
                    Assert.Empty(phone.Crashes);
                }

                // Confirms that the refused add created no user named Utan Epost.
                Assert.DoesNotContain((await _server.AdministrationService.GetOrganizationAsync(token, 1)).users, u => u.displayName == "Utan Epost");
            }
            finally
            {
                // The user was already removed during the test, so this does nothing unless the
                // test stopped before that.
                await RemoveAsync(token, 1, "stina.gammal@example.com");
            }
        }

        [Fact]
        public void BackOnEachAdminPageReturnsToThePageBefore()
        {
            // Nothing is saved or confirmed here, so the server is unchanged and no cleanup is
            // needed.
            using (var phone = AtUsersOf(TripServerFixture.Admin, "Anna Svensson", "Erik Berg"))
            {
                phone.Run("tap + Lägg till användare");
                Until(phone, "tap Nästa", "AdminSetUserPage)");
                phone.Run("tap Nästa");
                // Each back's screen is kept to check the page it returns to: check to name page,
                // name page to e-mail page, and e-mail page to users list.
                var fromCheck = phone.Run("back");
                var fromName = phone.Run("back");
                var fromEmail = Until(phone, "back", "Erik Berg");
                phone.Run("tap Erik Berg");
                phone.Run("tap Ta bort användare");
                // From the remove question back goes to the edit page, then to the users list,
                // then to the travellers list.
                var fromRemove = phone.Run("back");
                var fromEdit = phone.Run("back");
                var fromUsers = phone.Run("back");

                Assert.Contains("(//AdminTravelerPage/AdminTravelerUsersPage/AdminTravelerEmailPage/AdminSetUserPage)", fromCheck);
                Assert.Contains("(//AdminTravelerPage/AdminTravelerUsersPage/AdminTravelerEmailPage)", fromName);
                Assert.Contains(UsersPage, fromEmail);
                Assert.Contains("(//AdminTravelerPage/AdminTravelerUsersPage/AdminEditUserPage)", fromRemove);
                Assert.Contains(UsersPage, fromEdit);
                Assert.Contains("(//AdminTravelerPage)", fromUsers);
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
