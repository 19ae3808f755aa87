// Stands in for the unserved NuGet package DalSoft.Hosting.BackgroundQueue: its service registration.

using Microsoft.Extensions.DependencyInjection;

namespace DalSoft.Hosting.BackgroundQueue.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the <see cref="BackgroundQueue"/> (singleton) and the hosted service running its work items.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="onException">Called with the exception of a failed work item.</param>
    /// <param name="maxConcurrentCount">The number of work items running at the same time.</param>
    public static IServiceCollection AddBackgroundQueue(this IServiceCollection services, Action<Exception> onException,
        int maxConcurrentCount)
    {
        services.AddSingleton(new BackgroundQueue(onException, maxConcurrentCount));
        services.AddHostedService<BackgroundQueueService>();
        return services;
    }
}
