/*
 * Drives the administration calls of the shared trip-server fixture. An administrator adds a user
 * with permissions in organization 1, the new user reads back its grants and the travellers it
 * sees, and the administrator then removes it. Each service call takes its token string as an
 * argument.
 */
using System.Linq;
using System.Threading.Tasks;
using TelteRex.Models.Permissions;
using TelteRex.Models.Users;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// An administrator choosing who may see and book for a traveller, through AdministrationService.
    /// </summary>
    [Collection("Trip server")]
    public class AdministrationTests
    {
        /// <summary>
        /// The collection fixture is shared by every test in "Trip server", so a user added here is
        /// also removed here.
        /// </summary>
        private readonly TripServerFixture _app;

        public AdministrationTests(TripServerFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task AdminAddsUserWithPermissionsThenRemovesThem()
        {
            var token = await _app.SignInAsync(TripServerFixture.Admin);
            // The collection initializer adds ids 1 and 2 to the list permissionIds already holds.
            var permissions = new PermissionPayloadSend { OrganizationId = 1, permissionIds = { 1, 2 } };

            var added = await _app.AdministrationService.AddUserAsync(token, new UserPayloadAdd { displayName = "Nils Ny", signInEmail = "nils.ny@example.com" }, permissions);
            var addedToken = await _app.SignInAsync("nils.ny@example.com");
            var granted = await _app.AdministrationService.GetPermissionOrganizationAsync(addedToken);
            // Called without a token, straight after the new user's sign-in. The assertion below
            // expects traveller 1 alone.
            var seen = await _app.TravelerService.GetTravelersAsync();

            Assert.Equal(added.userId, granted.userId);
            Assert.Equal(new[] { 1, 2 }, granted.organizations.Single(o => o.OrganizationId == 1).permissionIds);
            Assert.Equal(new[] { 1 }, seen.Select(t => t.id));
            Assert.Contains((await _app.AdministrationService.GetOrganizationAsync(token, 1)).users, u => u.id == added.userId);

            // A successful removal answers with the string "ok".
            Assert.Equal("ok", await _app.AdministrationService.RemoveUserAsync(token, added.userId, 1));
            Assert.DoesNotContain((await _app.AdministrationService.GetOrganizationAsync(token, 1)).users, u => u.id == added.userId);
        }

        [Fact]
        public async Task ACallCarriesOnlyItsOwnToken()
        {
            var token = await _app.SignInAsync(TripServerFixture.Admin);

            // The admin token succeeds here, so the null below comes from the empty token alone.
            Assert.NotNull(await _app.AdministrationService.GetOrganizationAsync(token, 1));
            // Without a token of its own the server refuses the next call.
            Assert.Null(await _app.AdministrationService.GetOrganizationAsync("", 1));
        }
    }
}
