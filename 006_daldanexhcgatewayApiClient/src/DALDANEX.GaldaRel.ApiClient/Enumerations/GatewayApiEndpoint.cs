namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

/// <summary>
/// The endpoints of the gateway api client.
/// </summary>
public enum GatewayApiEndpoint
{
    GetValidScopes,
    UpdateAlexaEventgatewayAccessToken,
    GetHomematicPrograms,
    ExposeDevices,
    ExposeDevice,
    DeleteDevices,
    DeleteDevice,
    InitializeGateway,
    Reconnect,
    DeletableDevices,
    DeleteSelectedDevices,
    AddXmlApiAuthorization,
    DoorbellEventSourceDeviceChannelDatapoints
}
