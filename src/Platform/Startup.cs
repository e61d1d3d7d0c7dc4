/*
 * Builds the service provider from the service and view-model registrations and keeps it in the
 * static ServiceProvider. Calling Init again replaces it with a new provider and new singletons.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace TelteRex.Platform
{
    public static class Startup
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static IServiceProvider Init()
        {
            var serviceProvider = DependencyInjectionContainer.ConfigureServices(new ServiceCollection())
                .ConfigureViewModels()
                .BuildServiceProvider();

            ServiceProvider = serviceProvider;
            return serviceProvider;
        }
    }
}
