/*
 * Registers one security manager instance as a singleton and also hands that same instance to the
 * caller through the out parameter. Startup code can therefore use it before the service provider
 * is built.
 */
using DALDANEX.Security.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.Security.Extensions;

public static class SecurityManagerExtensions
{
    /// <summary>
    /// Registers the security manager of the application
    /// </summary>
    public static IServiceCollection UseSecurityManager(this IServiceCollection services, out ISecurityManager securityManager)
    {
        securityManager = new SecurityManager();
        services.AddSingleton(securityManager);

        return services;
    }

    private sealed class SecurityManager : ISecurityManager
    {
    }
}
