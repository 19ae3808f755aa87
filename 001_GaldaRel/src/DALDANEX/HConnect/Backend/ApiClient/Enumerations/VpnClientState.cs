namespace DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The connection state of a VPN client.
/// </summary>
public enum VpnClientState
{
    Connecting,
    Connected,
    Disconnected
}
