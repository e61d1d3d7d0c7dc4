// Stand-in for the trip back end's data: users and their permissions in organizations,
// travellers, trips, vehicles and their positions, and push installations, in memory, seeded from
// seed.json. Trip times are offsets from the server's start. Every call for a user answers only
// what that user's permissions allow; a refusal is an ApiError, which the routes send as the API's
// error body.
using System.Text.Json;

namespace TripServer;

public sealed class ApiError : Exception
{
    public ApiError(int status, string code, string message) : base(message)
    {
        Status = status;
        Code = code;
    }

    public int Status { get; }
    public string Code { get; }
}

/// <summary>
/// The error body of every failing answer.
/// </summary>
public class ErrorResponse
{
    public string ErrorCode { get; set; }
    public string OperationId { get; set; }
    public string ErrorMessage { get; set; }
    public string ErrorCategory { get; set; }
}

public class AppMeta
{
    public string MinReqAppVersion { get; set; } = "0.0.0";
    public string MinReqOsVersion { get; set; } = "0.0.0";
}

public class AppSettings
{
    public AppMeta Android { get; set; } = new AppMeta();
    public AppMeta Ios { get; set; } = new AppMeta();
}

public class Permission
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class Organization
{
    public int Id { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// A user and the permission ids held in each organization (organization id → permission ids).
/// </summary>
public class User
{
    public int Id { get; set; }
    public string ObjectIdentifier { get; set; }
    public string DisplayName { get; set; }
    public string SignInEmail { get; set; }
    public string Phone { get; set; }
    public Dictionary<int, List<int>> Permissions { get; set; } = new();

    public object View() => new
    {
        id = Id,
        objectIdentifier = ObjectIdentifier,
        displayName = DisplayName,
        signInEmail = SignInEmail,
        organisationIds = Permissions.Keys.OrderBy(id => id).ToArray(),
    };
}

public class Traveler
{
    public int Id { get; set; }
    public string GivenName { get; set; }
    public string Surname { get; set; }
    public string PersonalNumber { get; set; }
    public string Phone { get; set; }
    public string AdditionalInformation { get; set; }
    public object[] Places { get; set; } = Array.Empty<object>();
    public object[] ExtraServices { get; set; } = Array.Empty<object>();
    public object VehicleRequirement { get; set; }
    public int NumberOfFollowers { get; set; }
    public bool IsChild { get; set; }
    public string SamtransId { get; set; }
    public bool ProtectedIdentity { get; set; }
    public int[] OrganizationIds { get; set; } = Array.Empty<int>();
    public object[] CancellationPeriods { get; set; } = Array.Empty<object>();
    /// <summary>
    /// Set for each answer: whether the asking user administers the traveller.
    /// </summary>
    public bool UserHasAccess { get; set; }
    public string[] ContractingParties { get; set; } = Array.Empty<string>();
    public int TravelerOrganizationId { get; set; }

    public Traveler CopyFor(bool userHasAccess)
    {
        var copy = (Traveler)MemberwiseClone();
        copy.UserHasAccess = userHasAccess;
        return copy;
    }
}

public class Place
{
    public string Street { get; set; }
    public string City { get; set; }
    public string Description { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public class Driver
{
    public string Name { get; set; }
    public string Phone { get; set; }
}

public class Vehicle
{
    public int Id { get; set; }
    public string SamtransVehicleId { get; set; }
    public string RegistrationNumber { get; set; }
    public string VehicleTypeName { get; set; }
    public string VehicleTypeId { get; set; }
    public Driver Driver { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public class ExtraService
{
    public string SamtransId { get; set; }
    public string Description { get; set; }
}

public class TripState
{
    public int Id { get; set; }
    public string UpdatedByUser { get; set; }
    public string UpdatedByUserRole { get; set; }
    public string StateDescription { get; set; }
    public DateTimeOffset? Updated { get; set; }
}

/// <summary>
/// A trip as the seed gives it: times as minutes from the server's start, the vehicle by its
/// samtrans id.
/// </summary>
public class TripSeed
{
    public int Id { get; set; }
    public string SamtransId { get; set; }
    public int TravelerId { get; set; }
    public int PickupOffsetMinutes { get; set; }
    public int DurationMinutes { get; set; }
    public int State { get; set; }
    public string StateDescription { get; set; }
    public string Vehicle { get; set; }
    public Place Pickup { get; set; }
    public Place DropOff { get; set; }
    public ExtraService[] ExtraServices { get; set; } = Array.Empty<ExtraService>();
}

/// <summary>
/// A trip as the API answers it.
/// </summary>
public class Trip
{
    public int Id { get; set; }
    public string SamtransId { get; set; }
    public Place Pickup { get; set; }
    public Place DropOff { get; set; }
    public DateTimeOffset Time { get; set; }
    public bool IsCancelled { get; set; }
    public bool IsBooked { get; set; }
    public ExtraService[] ExtraServices { get; set; }
    public object TravelerInfo { get; set; }
    public string RegistrationNumber { get; set; }
    public int VehicleId { get; set; }
    public DateTimeOffset PickupDateTime { get; set; }
    public DateTimeOffset DropOffDateTime { get; set; }
    public string SamtransVehicleId { get; set; }
    public string VehicleTypeName { get; set; }
    public string VehicleTypeId { get; set; }
    public string TravelerGivenName { get; set; }
    public string TravelerSurname { get; set; }
    public Driver Driver { get; set; }
    public TripState CurrentState { get; set; }
    public int State { get; set; }
    public int TravelerId { get; set; }
}

public class Seed
{
    public AppSettings AppSettings { get; set; } = new AppSettings();
    public List<Permission> Permissions { get; set; } = new();
    public List<Organization> Organizations { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Traveler> Travelers { get; set; } = new();
    public List<Vehicle> Vehicles { get; set; } = new();
    public List<TripSeed> Trips { get; set; } = new();
}

public class UserPayload
{
    public int UserId { get; set; }
    public string DisplayName { get; set; }
    public string SignInEmail { get; set; }
}

public class PermissionPayload
{
    public int OrganizationId { get; set; }
    public int UserId { get; set; }
    public List<int> PermissionIds { get; set; } = new();
}

public class DeviceInstallation
{
    public string InstallationId { get; set; }
    public string Platform { get; set; }
    public string PushChannel { get; set; }
    public List<string> Tags { get; set; } = new();
}

/// <summary>
/// A vehicle's position under the names the app's hub client reads.
/// </summary>
public class VehiclePosition
{
    [System.Text.Json.Serialization.JsonPropertyName("Id")]
    public string Id { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("Latitude")]
    public double Latitude { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("Longitude")]
    public double Longitude { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("Source")]
    public string Source { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }
}

public class TripStore
{
    public const int SeeTrips = 1;
    public const int BookTrips = 2;
    public const int Administer = 3;

    // A cancelled trip may be booked again up to this long before its pickup.
    private static readonly TimeSpan RebookMargin = TimeSpan.FromHours(3);

    private readonly object _lock = new();
    private readonly Seed _seed;
    private readonly List<Trip> _trips;
    private readonly Dictionary<string, VehiclePosition> _positions = new();
    private readonly Dictionary<string, DeviceInstallation> _installations = new();
    private int _nextStateId = 1;

    private TripStore(Seed seed, DateTimeOffset start)
    {
        _seed = seed;
        _trips = seed.Trips.Select(t => TripOf(t, start)).ToList();
        foreach (var vehicle in seed.Vehicles)
        {
            _positions[vehicle.SamtransVehicleId] = new VehiclePosition
            {
                Id = vehicle.SamtransVehicleId,
                Latitude = vehicle.Latitude,
                Longitude = vehicle.Longitude,
                Source = "seed",
                Timestamp = start,
            };
        }
    }

    public static TripStore Load(string seedPath, DateTimeOffset start)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        // Whole minutes, so the trip times read as a timetable does.
        start = new DateTimeOffset(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0, start.Offset);
        return new TripStore(seed, start);
    }

    public AppSettings AppSettings => _seed.AppSettings;

    public List<Permission> Permissions => _seed.Permissions;

    /// <summary>
    /// The user signed in with this e-mail (any case); the first sign-in records the object id,
    /// which finds the user after their e-mail has changed.
    /// </summary>
    public User UserByEmail(string email, string objectId)
    {
        lock (_lock)
        {
            var user = _seed.Users.FirstOrDefault(u => objectId != null && u.ObjectIdentifier == objectId)
                ?? _seed.Users.FirstOrDefault(u => string.Equals(u.SignInEmail, email, StringComparison.OrdinalIgnoreCase));
            if (user != null && user.ObjectIdentifier == null)
            {
                user.ObjectIdentifier = objectId;
            }
            return user;
        }
    }

    public List<Traveler> Travelers(User user)
    {
        lock (_lock)
        {
            return _seed.Travelers
                .Where(t => Has(user, t.TravelerOrganizationId, SeeTrips))
                .Select(t => t.CopyFor(Has(user, t.TravelerOrganizationId, Administer)))
                .ToList();
        }
    }

    /// <summary>
    /// Trips not over yet that start within days, of the given travellers (all the user may see
    /// when none are given), soonest first.
    /// </summary>
    public List<Trip> UpcomingTrips(User user, int[] travelerIds, int days)
    {
        var now = DateTimeOffset.Now;
        return VisibleTrips(user, travelerIds, t => t.DropOffDateTime >= now && t.PickupDateTime <= now.AddDays(days))
            .OrderBy(t => t.PickupDateTime).ToList();
    }

    /// <summary>
    /// Trips that have started, latest first.
    /// </summary>
    public List<Trip> OldTrips(User user, int[] travelerIds)
    {
        var now = DateTimeOffset.Now;
        return VisibleTrips(user, travelerIds, t => t.PickupDateTime < now)
            .OrderByDescending(t => t.PickupDateTime).ToList();
    }

    public Trip OneTrip(User user, int id)
    {
        lock (_lock)
        {
            return VisibleTrip(user, id);
        }
    }

    /// <summary>
    /// Cancels a trip that has not started; returns its new state.
    /// </summary>
    public string Cancel(User user, int id)
    {
        lock (_lock)
        {
            var trip = BookableTrip(user, id);
            if (trip.IsCancelled)
            {
                throw new ApiError(409, "TripAlreadyCancelled", "Resan är redan avbokad.");
            }
            if (trip.PickupDateTime <= DateTimeOffset.Now)
            {
                throw new ApiError(409, "TripStarted", "Resan har redan börjat och går inte att boka av.");
            }
            SetState(trip, user, 5, "Avbokad");
            return trip.CurrentState.StateDescription;
        }
    }

    /// <summary>
    /// Books a cancelled trip again, if its pickup is at least three hours ahead; returns its new
    /// state.
    /// </summary>
    public string Reschedule(User user, int id)
    {
        lock (_lock)
        {
            var trip = BookableTrip(user, id);
            if (!trip.IsCancelled)
            {
                throw new ApiError(409, "TripNotCancelled", "Resan är inte avbokad.");
            }
            if (trip.PickupDateTime < DateTimeOffset.Now + RebookMargin)
            {
                throw new ApiError(409, "TooLateToRebook", "Resan går ej att boka på: det är mindre än tre timmar kvar till hämtning.");
            }
            SetState(trip, user, 1, "Bokad");
            return trip.CurrentState.StateDescription;
        }
    }

    /// <summary>
    /// The organization and its users, for one who administers it.
    /// </summary>
    public object OrganizationWithUsers(User user, int id)
    {
        lock (_lock)
        {
            var organization = AdministeredOrganization(user, id);
            return new
            {
                id = organization.Id,
                name = organization.Name,
                users = _seed.Users.Where(u => u.Permissions.ContainsKey(id)).Select(u => u.View()).ToList(),
            };
        }
    }

    /// <summary>
    /// The users with this e-mail (none or one), for one who administers some organization or
    /// asks for their own.
    /// </summary>
    public List<object> UsersByEmail(User user, string email)
    {
        lock (_lock)
        {
            if (!string.Equals(user.SignInEmail, email, StringComparison.OrdinalIgnoreCase) && !user.Permissions.Values.Any(ids => ids.Contains(Administer)))
            {
                throw Forbidden();
            }
            return _seed.Users
                .Where(u => string.Equals(u.SignInEmail, email, StringComparison.OrdinalIgnoreCase))
                .Select(u => u.View()).ToList();
        }
    }

    /// <summary>
    /// Makes the user with the payload's e-mail, a new one if none has it, a member of the
    /// organization, still without permissions.
    /// </summary>
    public object AddUser(User user, int organizationId, UserPayload payload)
    {
        lock (_lock)
        {
            AdministeredOrganization(user, organizationId);
            if (string.IsNullOrWhiteSpace(payload?.SignInEmail))
            {
                throw new ApiError(400, "EmailMissing", "En e-postadress behövs.");
            }
            var added = _seed.Users.FirstOrDefault(u => string.Equals(u.SignInEmail, payload.SignInEmail, StringComparison.OrdinalIgnoreCase));
            var info = "Användaren fanns redan.";
            if (added == null)
            {
                added = new User
                {
                    Id = _seed.Users.Max(u => u.Id) + 1,
                    DisplayName = payload.DisplayName,
                    SignInEmail = payload.SignInEmail.Trim(),
                };
                _seed.Users.Add(added);
                info = "Användaren skapades.";
            }
            if (!added.Permissions.ContainsKey(organizationId))
            {
                added.Permissions[organizationId] = new List<int>();
            }
            return new { id = added.Id, info };
        }
    }

    /// <summary>
    /// Replaces a member's permissions in the organization.
    /// </summary>
    public string SetPermissions(User user, PermissionPayload payload)
    {
        lock (_lock)
        {
            AdministeredOrganization(user, payload.OrganizationId);
            var member = Member(payload.UserId, payload.OrganizationId);
            var unknown = payload.PermissionIds.Where(id => _seed.Permissions.All(p => p.Id != id)).ToList();
            if (unknown.Count > 0)
            {
                throw new ApiError(400, "UnknownPermission", $"Okänd behörighet: {string.Join(", ", unknown)}.");
            }
            member.Permissions[payload.OrganizationId] = payload.PermissionIds.Distinct().OrderBy(id => id).ToList();
            return "Behörigheterna sparades.";
        }
    }

    /// <summary>
    /// The signed-in user's permissions, one entry for each organization.
    /// </summary>
    public object PermissionsOf(User user)
    {
        lock (_lock)
        {
            return new
            {
                userId = user.Id,
                organizations = user.Permissions.OrderBy(p => p.Key).Select(p => new PermissionPayload
                {
                    OrganizationId = p.Key,
                    UserId = user.Id,
                    PermissionIds = p.Value.ToList(),
                }).ToList(),
            };
        }
    }

    public string RemoveUser(User user, int userId, int organizationId)
    {
        lock (_lock)
        {
            AdministeredOrganization(user, organizationId);
            Member(userId, organizationId).Permissions.Remove(organizationId);
            return "Användaren togs bort.";
        }
    }

    public UserPayload UpdateUser(User user, int userId, UserPayload payload)
    {
        lock (_lock)
        {
            var target = ManagedUser(user, userId);
            target.DisplayName = payload.DisplayName ?? target.DisplayName;
            target.SignInEmail = payload.SignInEmail ?? target.SignInEmail;
            return new UserPayload { UserId = target.Id, DisplayName = target.DisplayName, SignInEmail = target.SignInEmail };
        }
    }

    public string ResetPhone(User user, int userId)
    {
        lock (_lock)
        {
            ManagedUser(user, userId).Phone = null;
            return "Telefonnumret nollställdes.";
        }
    }

    public VehiclePosition SetPosition(string vehicleId, double latitude, double longitude, string source)
    {
        lock (_lock)
        {
            var position = new VehiclePosition
            {
                Id = vehicleId,
                Latitude = latitude,
                Longitude = longitude,
                Source = source ?? "vehicle",
                Timestamp = DateTimeOffset.Now,
            };
            _positions[vehicleId] = position;
            return position;
        }
    }

    public VehiclePosition LatestPosition(string vehicleId)
    {
        lock (_lock)
        {
            return vehicleId != null && _positions.TryGetValue(vehicleId, out var position) ? position : null;
        }
    }

    /// <summary>
    /// Records the installation, replacing an earlier one with the same id.
    /// </summary>
    public void Register(DeviceInstallation installation)
    {
        lock (_lock)
        {
            if (string.IsNullOrEmpty(installation?.InstallationId))
            {
                throw new ApiError(400, "InstallationIdMissing", "InstallationId saknas.");
            }
            _installations[installation.InstallationId] = installation;
        }
    }

    public List<DeviceInstallation> Installations()
    {
        lock (_lock)
        {
            return _installations.Values.ToList();
        }
    }

    private Trip TripOf(TripSeed seed, DateTimeOffset start)
    {
        var traveler = _seed.Travelers.First(t => t.Id == seed.TravelerId);
        var vehicle = _seed.Vehicles.FirstOrDefault(v => v.SamtransVehicleId == seed.Vehicle);
        var pickup = start.AddMinutes(seed.PickupOffsetMinutes);
        var cancelled = seed.StateDescription.Contains("avbokad", StringComparison.OrdinalIgnoreCase);
        return new Trip
        {
            Id = seed.Id,
            SamtransId = seed.SamtransId,
            Pickup = seed.Pickup,
            DropOff = seed.DropOff,
            Time = pickup,
            PickupDateTime = pickup,
            DropOffDateTime = pickup.AddMinutes(seed.DurationMinutes),
            IsCancelled = cancelled,
            IsBooked = !cancelled,
            ExtraServices = seed.ExtraServices,
            TravelerInfo = new { samtransId = traveler.SamtransId, additionalInformation = traveler.AdditionalInformation },
            RegistrationNumber = vehicle?.RegistrationNumber,
            VehicleId = vehicle?.Id ?? 0,
            SamtransVehicleId = vehicle?.SamtransVehicleId,
            VehicleTypeName = vehicle?.VehicleTypeName,
            VehicleTypeId = vehicle?.VehicleTypeId,
            Driver = vehicle?.Driver,
            TravelerGivenName = traveler.GivenName,
            TravelerSurname = traveler.Surname,
            TravelerId = traveler.Id,
            State = seed.State,
            CurrentState = new TripState { Id = _nextStateId++, StateDescription = seed.StateDescription, UpdatedByUserRole = "System", Updated = start },
        };
    }

    private List<Trip> VisibleTrips(User user, int[] travelerIds, Func<Trip, bool> when)
    {
        lock (_lock)
        {
            var visible = _seed.Travelers.Where(t => Has(user, t.TravelerOrganizationId, SeeTrips)).Select(t => t.Id);
            if (travelerIds != null && travelerIds.Length > 0)
            {
                visible = visible.Intersect(travelerIds);
            }
            var ids = visible.ToHashSet();
            return _trips.Where(t => ids.Contains(t.TravelerId) && when(t)).ToList();
        }
    }

    private Trip VisibleTrip(User user, int id)
    {
        var trip = _trips.FirstOrDefault(t => t.Id == id);
        if (trip == null || !Has(user, OrganizationOf(trip), SeeTrips))
        {
            throw new ApiError(404, "TripNotFound", $"Resan {id} finns inte.");
        }
        return trip;
    }

    private Trip BookableTrip(User user, int id)
    {
        var trip = VisibleTrip(user, id);
        if (!Has(user, OrganizationOf(trip), BookTrips))
        {
            throw new ApiError(403, "Forbidden", "Du får inte boka av eller boka på resor åt den här resenären.");
        }
        return trip;
    }

    private void SetState(Trip trip, User user, int state, string description)
    {
        trip.IsCancelled = state == 5;
        trip.IsBooked = !trip.IsCancelled;
        trip.State = state;
        trip.CurrentState = new TripState
        {
            Id = _nextStateId++,
            StateDescription = description,
            UpdatedByUser = user.SignInEmail,
            UpdatedByUserRole = "Anhörig",
            Updated = DateTimeOffset.Now,
        };
    }

    private int OrganizationOf(Trip trip) => _seed.Travelers.First(t => t.Id == trip.TravelerId).TravelerOrganizationId;

    private Organization AdministeredOrganization(User user, int organizationId)
    {
        var organization = _seed.Organizations.FirstOrDefault(o => o.Id == organizationId);
        if (organization == null)
        {
            throw new ApiError(404, "OrganizationNotFound", $"Organisationen {organizationId} finns inte.");
        }
        if (!Has(user, organizationId, Administer))
        {
            throw Forbidden();
        }
        return organization;
    }

    private User Member(int userId, int organizationId)
    {
        var member = _seed.Users.FirstOrDefault(u => u.Id == userId && u.Permissions.ContainsKey(organizationId));
        if (member == null)
        {
            throw new ApiError(404, "UserNotFound", $"Användaren {userId} hör inte till organisationen {organizationId}.");
        }
        return member;
    }

    /// <summary>
    /// A user may change themself, and an administrator the members of their organizations.
    /// </summary>
    private User ManagedUser(User user, int userId)
    {
        var target = _seed.Users.FirstOrDefault(u => u.Id == userId);
        if (target == null)
        {
            throw new ApiError(404, "UserNotFound", $"Användaren {userId} finns inte.");
        }
        if (target != user && !target.Permissions.Keys.Any(org => Has(user, org, Administer)))
        {
            throw Forbidden();
        }
        return target;
    }

    private static bool Has(User user, int organizationId, int permission) =>
        user.Permissions.TryGetValue(organizationId, out var ids) && ids.Contains(permission);

    private static ApiError Forbidden() => new(403, "Forbidden", "Du har inte behörighet till det här.");
}
