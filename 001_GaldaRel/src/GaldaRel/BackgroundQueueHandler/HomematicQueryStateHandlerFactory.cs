/*
 * Keeps the service provider it was constructed with and passes it to a new
 * HomematicQueryStateHandler on each Create call, so each deferred ReportState request gets its
 * own handler.
 */
using System;
using DALDANEX.DependencyInjection.Attributes;

namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// Creates the handlers of deferred Alexa ReportState requests.
/// </summary>
[AutoRegisterSingleton(typeof(IHomematicQueryStateHandlerFactory))]
public class HomematicQueryStateHandlerFactory : IHomematicQueryStateHandlerFactory
{
    private IServiceProvider ServiceProvider { get; }

    public HomematicQueryStateHandlerFactory(IServiceProvider serviceProvider)
    {
        // Rejecting null here makes a missing provider fail at construction rather than later
        // inside a handler.
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    /// <inheritdoc />
    public IHomematicQueryStateHandler Create() => new HomematicQueryStateHandler(ServiceProvider);
}
