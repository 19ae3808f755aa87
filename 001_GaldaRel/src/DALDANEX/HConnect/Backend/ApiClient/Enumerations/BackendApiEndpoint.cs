namespace DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The endpoints of the HConnect backend (paths in the settings <c>ApiClients:BackendApiClient:Endpoints</c>).
/// </summary>
public enum BackendApiEndpoint
{
    ClientConfiguration,
    VirtualHueDevices,
    HomematicEvent,
    WatchedChannelEvent,
    SmsEvent,
    RouterInformation,
    InitialVpnClientInventory,
    InitialOpenVpnClientInventory,
    UpdateVpnClientInventory,
    ConnectionFlooding,
    HomematicStates,
    AlexaEventGatewayEventLog
}
