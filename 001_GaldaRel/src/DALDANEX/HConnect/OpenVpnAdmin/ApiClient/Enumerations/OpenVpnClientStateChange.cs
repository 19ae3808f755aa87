namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations;

/// <summary>
/// The change of the connection state of a VPN client.
/// </summary>
public enum OpenVpnClientStateChange
{
    // TODO(area F): members and values beyond those the callers use
    Connecting,
    Reconnecting,
    Connected,
    Disconnected
}
