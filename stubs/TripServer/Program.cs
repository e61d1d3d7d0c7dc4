// Stand-in for the trip back end that the app's services call: the trip, traveller, user,
// organization and app-settings routes under /api/v1/, the vehicle hub at /api (SignalR) with the
// route where a vehicle posts its position, and the push registration. The user is read from the
// bearer token that the sign-in stand-in issues (an unsigned JWT, matched by its e-mail).
// Start: dotnet run --project stubs/TripServer -- --urls http://127.0.0.1:5080
using System.Buffers.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace TripServer;

public static class Program
{
    public const string DefaultUrls = "http://127.0.0.1:5080";

    public static void Main(string[] args)
    {
        Build(args, null).Run();
    }

    /// <summary>
    /// Builds and starts the server on urls ("http://127.0.0.1:0" takes a free port; app.Urls then
    /// tells which), seeded from seedPath or else the seed.json next to the program.
    /// </summary>
    public static WebApplication Start(string urls, string seedPath = null)
    {
        var app = Build(new[] { "--urls", urls }, seedPath);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    private static WebApplication Build(string[] args, string seedPath)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(DefaultUrls);
        }
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(TripStore.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), DateTimeOffset.Now));

        var app = builder.Build();
        MapApi(app.MapGroup("/api/v1"));

        // The hub refuses a connection without a signed-in user already when it starts (negotiate).
        app.Use(async (http, next) =>
        {
            if (http.Request.Path.StartsWithSegments("/api/negotiate"))
            {
                try
                {
                    SignedIn(http, http.RequestServices.GetRequiredService<TripStore>());
                }
                catch (ApiError e)
                {
                    http.Response.StatusCode = e.Status;
                    return;
                }
            }
            await next();
        });
        app.MapHub<VehicleHub>("/api");
        app.MapPost("/api/vehicles/{id}/position", async (string id, VehiclePosition body, TripStore store, IHubContext<VehicleHub> hub) =>
        {
            var position = store.SetPosition(id, body.Latitude, body.Longitude, body.Source);
            await hub.Clients.Group(id).SendAsync("OnBroadcast", position);
            return Results.Json(position);
        });
        app.MapPost("/api/notifications/register", (DeviceInstallation body, TripStore store) => Run(() => { store.Register(body); return "ok"; }));
        app.MapGet("/api/notifications/installations", (TripStore store) => Results.Json(store.Installations()));
        return app;
    }

    private static void MapApi(RouteGroupBuilder api)
    {
        // Asked before sign-in, so it needs no token.
        api.MapGet("/appsettings", (TripStore store) => Results.Json(store.AppSettings));

        api.MapGet("/travelers", (HttpContext http, TripStore store) => Signed(http, store, user => store.Travelers(user)));
        api.MapGet("/trips", (HttpContext http, TripStore store, int? days, int[] travelerIds) =>
            Signed(http, store, user => store.UpcomingTrips(user, travelerIds, days ?? 30)));
        api.MapGet("/trips/old", (HttpContext http, TripStore store, int[] travelerIds) => Signed(http, store, user => store.OldTrips(user, travelerIds)));
        api.MapGet("/trips/{id:int}", (HttpContext http, TripStore store, int id) => Signed(http, store, user => store.OneTrip(user, id)));
        api.MapPatch("/trips/{id:int}/cancel", (HttpContext http, TripStore store, int id) => Signed(http, store, user => store.Cancel(user, id)));
        api.MapPatch("/trips/{id:int}/reschedule", (HttpContext http, TripStore store, int id) => Signed(http, store, user => store.Reschedule(user, id)));

        api.MapGet("/organizations/permissions", (HttpContext http, TripStore store) => Signed(http, store, user => store.Permissions));
        api.MapPost("/organizations/permissions", (HttpContext http, TripStore store, PermissionPayload body) =>
            Signed(http, store, user => store.SetPermissions(user, body)));
        api.MapGet("/organizations/{id:int}", (HttpContext http, TripStore store, int id) => Signed(http, store, user => store.OrganizationWithUsers(user, id)));

        api.MapGet("/users", (HttpContext http, TripStore store, string email) => Signed(http, store, user => store.UsersByEmail(user, email)));
        api.MapGet("/users/permissions", (HttpContext http, TripStore store) => Signed(http, store, user => store.PermissionsOf(user)));
        api.MapPost("/users/organization/{organizationId:int}", (HttpContext http, TripStore store, int organizationId, UserPayload body) =>
            Signed(http, store, user => store.AddUser(user, organizationId, body)));
        api.MapPut("/users/{id:int}", (HttpContext http, TripStore store, int id, UserPayload body) => Signed(http, store, user => store.UpdateUser(user, id, body)));
        api.MapDelete("/users/{id:int}/organizations/{organizationId:int}", (HttpContext http, TripStore store, int id, int organizationId) =>
            Signed(http, store, user => store.RemoveUser(user, id, organizationId)));
        api.MapDelete("/users/{id:int}/ResetPhoneNumber", (HttpContext http, TripStore store, int id) => Signed(http, store, user => store.ResetPhone(user, id)));
    }

    /// <summary>
    /// Answers work's result for the signed-in user as JSON; a refusal as the error body.
    /// </summary>
    private static IResult Signed(HttpContext http, TripStore store, Func<User, object> work)
    {
        return Run(() => work(SignedIn(http, store)));
    }

    private static IResult Run(Func<object> work)
    {
        try
        {
            return Results.Json(work());
        }
        catch (ApiError e)
        {
            var category = e.Status switch { 401 => "Authentication", 403 => "Authorization", 404 => "NotFound", _ => "Validation" };
            return Results.Json(new ErrorResponse
            {
                ErrorCode = e.Code,
                OperationId = Guid.NewGuid().ToString(),
                ErrorMessage = e.Message,
                ErrorCategory = category,
            }, statusCode: e.Status);
        }
    }

    /// <summary>
    /// The seeded user whose e-mail the bearer token (or, for the hub, access_token) carries.
    /// The token is not checked for a signature: the sign-in stand-in makes none.
    /// </summary>
    public static User SignedIn(HttpContext http, TripStore store)
    {
        var header = http.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : http.Request.Query["access_token"].ToString();
        if (string.IsNullOrEmpty(token))
        {
            throw new ApiError(401, "Unauthorized", "Ingen inloggning: anropet saknar token.");
        }

        JsonNode payload;
        try
        {
            payload = JsonNode.Parse(Base64Url.DecodeFromChars(token.Split('.')[1]));
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is System.Text.Json.JsonException)
        {
            throw new ApiError(401, "InvalidToken", "Token går inte att läsa.");
        }

        var expires = payload?["exp"]?.GetValue<long>();
        if (expires != null && DateTimeOffset.FromUnixTimeSeconds(expires.Value) < DateTimeOffset.UtcNow)
        {
            throw new ApiError(401, "TokenExpired", "Inloggningen har gått ut.");
        }
        var email = payload?["email"]?.GetValue<string>() ?? payload?["emails"]?.AsArray().FirstOrDefault()?.GetValue<string>();
        var user = email == null ? null : store.UserByEmail(email, payload["oid"]?.GetValue<string>());
        if (user == null)
        {
            throw new ApiError(401, "UnknownUser", $"Användaren {email} finns inte.");
        }
        return user;
    }
}

/// <summary>
/// The vehicle hub: a signed-in user asks a vehicle's latest position and joins its group to get
/// each new one as "OnBroadcast".
/// </summary>
public class VehicleHub : Hub
{
    private readonly TripStore _store;

    public VehicleHub(TripStore store)
    {
        _store = store;
    }

    public override Task OnConnectedAsync()
    {
        try
        {
            Program.SignedIn(Context.GetHttpContext(), _store);
        }
        catch (ApiError e)
        {
            throw new HubException(e.Message);
        }
        return base.OnConnectedAsync();
    }

    public VehiclePosition GetLatestPositionById(string vehicleId)
    {
        return _store.LatestPosition(vehicleId);
    }

    public Task JoinGroup(string vehicleId)
    {
        return Groups.AddToGroupAsync(Context.ConnectionId, vehicleId);
    }

    public Task LeaveGroup(string vehicleId)
    {
        return Groups.RemoveFromGroupAsync(Context.ConnectionId, vehicleId);
    }
}
