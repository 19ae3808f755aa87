using System;
using System.Collections.Concurrent;
using DALDANEX.DependencyInjection.Attributes;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.DependencyInjection.Base
{
    /// <summary>
    /// Holds one lazy resolver per service type, resolving the service from the repository's service provider on first access
    /// </summary>
    [AutoRegisterScoped]
    public class LazyResolverRepository : BaseDiService
    {
        private readonly ConcurrentDictionary<Type, object?> _resolvers = new();

        public LazyResolverRepository(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Nothing to register ahead: the resolvers of the properties marked with the ResolveLazy attribute are created on first request
        /// </summary>
        /// <param name="serviceType">The type of the service using the repository</param>
        public void RegisterServices(Type serviceType)
        {
        }

        /// <summary>
        /// Returns the lazy resolver of the service type (created on first request) or null if the service type is not registered
        /// </summary>
        public Lazy<TResolved>? TryLazyResolver<TResolved>() where TResolved : class
        {
            return (Lazy<TResolved>?)_resolvers.GetOrAdd(typeof(TResolved), _ => CreateResolver<TResolved>());
        }

        private Lazy<TResolved>? CreateResolver<TResolved>() where TResolved : class
        {
            var isService = ServiceProvider.GetService<IServiceProviderIsService>();
            if (isService != null && !isService.IsService(typeof(TResolved)))
            {
                return null;
            }

            return new Lazy<TResolved>(() => ServiceProvider.GetRequiredService<TResolved>());
        }
    }
}
