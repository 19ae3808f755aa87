/*
 * Exercises attribute-based auto-registration through UseAutoRegistration with scope validation
 * on. The attributed types cover the three lifetimes and three ways of registering a service. A
 * service can be registered under an interface named in the attribute, under a marker interface
 * that derives from IAutoRegistration, or as its own class. LazyConsumer checks BaseDiService's
 * LazyResolver for one registered and one unregistered service.
 */
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.DependencyInjection.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.DependencyInjection;

public interface ITypedService;

/// <summary>
/// Registered as a singleton under the interface named in the attribute, so repeated resolution
/// gives the same instance.
/// </summary>
[AutoRegisterSingleton(typeof(ITypedService))]
public class TypedService : ITypedService;

/// <summary>
/// Deriving from IAutoRegistration lets the attribute-only MarkedService be resolved through this
/// interface, as the first test asserts.
/// </summary>
public interface IMarkedService : IAutoRegistration;

[AutoRegisterTransient]
public class MarkedService : IMarkedService;

/// <summary>
/// Scoped, so it must be resolved from a scope; with ValidateScopes on, resolving it from the root
/// provider throws.
/// </summary>
[AutoRegisterScoped]
public class SelfService(IServiceProvider serviceProvider, ITypedService typed)
{
    public IServiceProvider Provider { get; } = serviceProvider;

    public ITypedService Typed { get; } = typed;
}

/// <summary>
/// Has no implementation, so the lazy lookup for it is expected to give null.
/// </summary>
public interface INeverRegistered;

[AutoRegisterSingleton]
public class LazyConsumer(IServiceProvider serviceProvider) : BaseDiService(serviceProvider)
{
    /// <summary>
    /// The test expects the same singleton instance that the provider returns for ITypedService.
    /// </summary>
    [ResolveLazy] public ITypedService Typed => LazyResolver<ITypedService>()!.Value;

    public Lazy<INeverRegistered>? NeverRegistered => LazyResolver<INeverRegistered>();
}

public class AutoRegistrationTests
{
    /// <summary>
    /// ValidateScopes makes the provider refuse scoped services from the root and singletons that
    /// depend on scoped ones.
    /// </summary>
    private static ServiceProvider Provider() =>
        new ServiceCollection().UseAutoRegistration().BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });

    [Fact]
    public void AttributedServicesAreRegisteredByTypeMarkerInterfaceOrAsThemselves()
    {
        using var provider = Provider();
        using var scope = provider.CreateScope();

        var typed = provider.GetRequiredService<ITypedService>();
        Assert.Same(typed, provider.GetRequiredService<ITypedService>());
        // Transient means a new instance for each resolution.
        Assert.NotSame(provider.GetRequiredService<IMarkedService>(), provider.GetRequiredService<IMarkedService>());
        var self = scope.ServiceProvider.GetRequiredService<SelfService>();
        Assert.Same(typed, self.Typed);
        // A scoped service receives the scope's provider as its IServiceProvider, not the root.
        Assert.Same(scope.ServiceProvider, self.Provider);
    }

    [Fact]
    public void LazyResolverOfSingletonResolvesRegisteredServicesAndNothingForUnregistered()
    {
        using var provider = Provider();

        var consumer = provider.GetRequiredService<LazyConsumer>();

        Assert.Same(provider.GetRequiredService<ITypedService>(), consumer.Typed);
        // LazyResolver returns null, not a Lazy that fails later, when the service is not
        // registered.
        Assert.Null(consumer.NeverRegistered);
    }
}
