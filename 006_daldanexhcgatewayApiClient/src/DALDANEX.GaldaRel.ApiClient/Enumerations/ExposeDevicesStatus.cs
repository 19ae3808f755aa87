namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

/// <summary>
/// The result status of exposing the devices of a gateway to Alexa.
/// </summary>
public enum ExposeDevicesStatus
{
    // TODO(area A): values, LocalizedDescription attributes (GatewayApiClientResource keys); OK and Success must agree (see map alexa.md 1.1)
    Pending,
    Success,
    OK = Success,
    Empty,
    Failure,
    ApiNotAccessable,
    EventSizeExceeded,
    RequestUnauthorized
}
