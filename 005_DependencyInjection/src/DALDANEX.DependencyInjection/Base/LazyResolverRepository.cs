using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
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
        private static readonly MethodInfo CreateResolverMethod = typeof(LazyResolverRepository).GetMethod(nameof(CreateResolver), BindingFlags.Instance | BindingFlags.NonPublic)!;

        private readonly ConcurrentDictionary<Type, object?> _resolvers = new();

        public LazyResolverRepository(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Registers lazy resolvers for all properties of the type marked with the ResolveLazy attribute
        /// </summary>
        /// <param name="serviceType">The type of the service using the repository</param>
        public void RegisterServices(Type serviceType)
        {
            var properties = serviceType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.IsDefined(typeof(ResolveLazyAttribute), true) && (p.PropertyType.IsClass || p.PropertyType.IsInterface));

            foreach (var property in properties)
            {
                _resolvers.GetOrAdd(property.PropertyType, type => CreateResolverMethod.MakeGenericMethod(type).Invoke(this, null));
            }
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
