namespace DALDANEX.TarManager;

using System;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Access to the tar manager.
/// </summary>
public static class TarManagerExtensions
{
    /// <summary>
    /// Gets a new, empty tar.gz archive.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns>The archive.</returns>
    public static ITarManager TarManager(this IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<ITarManager>();
    }
}
