// Stand-in for the AvalancheX framework (not available): the service locator, written from the callers in src/
// (see ../shared/reference/avalanchex-api.md §4.9).
using System;
using System.Collections.Concurrent;
using AvalancheX.Business;
using AvalancheX.Data;

namespace AvalancheX.Services
{
    /// <summary>
    /// An open registry the host fills with Register. Without a registration IPersister and ITransactionScopeFactory
    /// resolve to MemoryDatabase.Default and ITemplateService to a TemplateService; anything else to null.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();
        private static readonly Lazy<TemplateService> _templateService = new Lazy<TemplateService>(() => new TemplateService());

        public static void Register<S>(S instance)
        {
            _factories[typeof(S)] = () => instance;
        }

        /// <summary>The factory runs on every GetService.</summary>
        public static void Register<S>(Func<S> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            _factories[typeof(S)] = () => factory();
        }

        public static S GetService<S>() => (S)GetService(typeof(S));

        public static object GetService(Type serviceType)
        {
            if (_factories.TryGetValue(serviceType, out Func<object> factory)) return factory();
            if (serviceType == typeof(IPersister) || serviceType == typeof(ITransactionScopeFactory)) return MemoryDatabase.Default;
            if (serviceType == typeof(ITemplateService)) return _templateService.Value;
            return null;
        }
    }
}
