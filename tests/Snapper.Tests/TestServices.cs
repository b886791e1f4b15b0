using System;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Snapper.Tests
{
    /// <summary>
    /// The program's services look their parts up in Ioc.Default, which takes one provider per
    /// process. Tests put the parts they play here, and that one provider answers with them.
    /// </summary>
    internal static class TestServices
    {
        private static readonly ConcurrentDictionary<Type, object> _services = new();

        static TestServices()
        {
            Ioc.Default.ConfigureServices(new Provider());
        }

        public static void Set<T>(T service) where T : class
        {
            _services[typeof(T)] = service;
        }

        private sealed class Provider : IServiceProvider
        {
            public object GetService(Type serviceType)
            {
                return _services.TryGetValue(serviceType, out var service) ? service : null;
            }
        }
    }
}
