using System;
using System.Collections.Generic;

namespace Footprints.ChatServer.Client.Helpers
{
    /// <summary>
    /// Services given by the platform. Each is built by its factory on first Resolve and then shared.
    /// </summary>
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> create)
        {
            lock (services)
                services[typeof(T)] = new Lazy<object>(() => create());
        }

        /// <summary>Returns default(T) when nothing is registered for T.</summary>
        public static T Resolve<T>()
        {
            Lazy<object> service;
            lock (services)
                if (!services.TryGetValue(typeof(T), out service))
                    return default(T);
            return (T)service.Value;
        }
    }
}
