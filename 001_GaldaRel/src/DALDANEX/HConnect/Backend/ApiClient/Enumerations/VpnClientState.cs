namespace DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The connection state of a VPN client.
/// </summary>
public enum VpnClientState
{
    // TODO(area F): members and values beyond those the callers use
    Connecting,
    Connected,
    Disconnected
}
