using System;
using System.Collections.Generic;

namespace TelteRex.Services
{
    /// <summary>
    /// Services that the platform registers before the app starts, such as the device's push
    /// installation.
    /// </summary>
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function)
            => services[typeof(T)] = new Lazy<object>(() => function());

        public static T Resolve<T>()
            => (T)services[typeof(T)].Value;
    }
}
