/*
 * Extension methods that register services and view models in a
 * Microsoft.Extensions.DependencyInjection collection. Each returns the same collection so that
 * calls can be chained, as Startup.Init does.
 */
using TelteRex.Services;
using TelteRex.Services.Administration;
using TelteRex.Services.Settings;
using TelteRex.Services.Trip;
using TelteRex.Services.TripApi;
using TelteRex.Services.Traveler;
using Microsoft.Extensions.DependencyInjection;
using TelteRex.ViewModels;

namespace TelteRex.Platform
{
    public static class DependencyInjectionContainer
    {
        public static IServiceCollection ConfigureServices(this IServiceCollection services)
        {
            // ITripApiClient is registered twice, first here as a typed HTTP client and then below
            // as a singleton. When a single instance is resolved, the container uses the later
            // registration.
            services.AddHttpClient<ITripApiClient, TripApiClient>();

            // Singleton services get one instance per built provider, shared by every consumer.
            services.AddSingleton<IUserSettings, LocalDeviceUserSettings>();
            services.AddSingleton<ITripApiClient, TripApiClient>();
            services.AddSingleton<ISerializerService, SerializerService>();
            services.AddSingleton<ITravelerService, TravelerService>();
            services.AddSingleton<IB2CAuthClient, B2CAuthClient>();            
            services.AddSingleton<ITripService, TripService>();
            services.AddSingleton<IAdministrationService, AdministrationService>();

            return services;
        }

        /// <summary>
        /// Registers three view models as singletons, so every resolve from the same provider
        /// returns the same instance.
        /// </summary>
        public static IServiceCollection ConfigureViewModels(this IServiceCollection services)
        {
            services.AddSingleton<LoginViewModel>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<MyTripsViewModel>();

            return services;
        }
    }
}
