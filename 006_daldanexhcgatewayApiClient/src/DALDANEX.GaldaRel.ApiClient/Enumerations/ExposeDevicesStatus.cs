using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.GaldaRel.ApiClient.Resources;

namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

/// <summary>
/// The result status of exposing the devices of a gateway to Alexa.
/// </summary>
public enum ExposeDevicesStatus
{
    /// <summary>
    /// The devices are (being) exposed without failure. OK and Pending are the names 001 uses for the same state:
    /// GetEndpointsToExpose sets Success, the discovery tests for OK and ExposeDevicesAsync goes on while the status is Pending.
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_Success))]
    Success,

    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_Success))]
    OK = Success,

    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_Success))]
    Pending = Success,

    /// <summary>
    /// Sending the events failed.
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_ExposeFailed))]
    Failure,

    /// <summary>
    /// There are valid devices, but none to expose.
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_NothingToExpose))]
    Empty,

    /// <summary>
    /// No valid device could be read from the central unit.
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_XmlApiFailure))]
    ApiNotAccessable,

    /// <summary>
    /// The event gateway refused an event as too large.
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.ExposeDevices_ExposeFailed))]
    EventSizeExceeded,

    /// <summary>
    /// The gateway api refused the request (HTTP 401/403).
    /// </summary>
    [LocalizedDescription<GatewayApiClientResource>(nameof(GatewayApiClientResource.RequestResult_Unauthorized))]
    RequestUnauthorized
}
