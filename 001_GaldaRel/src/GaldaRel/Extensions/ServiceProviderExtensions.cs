using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extension methods for the <see cref="IServiceProvider"/> interface
/// </summary>
public static class ServiceProviderExtensions
{
    /// <summary>
    /// News the alexa gateway event.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="eventType">Type of the event.</param>
    /// <returns>A new <see cref="ISendAlexaGatewayEvent"/> instance</returns>
    public static ISendAlexaGatewayEvent NewAlexaGatewayEvent(this IServiceProvider serviceProvider,
        AlexaEventGatewayEventType eventType)
    {
        // EventType is set on the resolved instance. If that service is registered as shared, all
        // callers see the last type set. An unregistered service throws.
        var eventTrigger = serviceProvider.GetRequiredService<ISendAlexaGatewayEvent>();
        eventTrigger.EventType = eventType;
        return eventTrigger;
    }
}
