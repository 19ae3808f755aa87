namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations;

/// <summary>
/// The change of the connection state of a VPN client.
/// </summary>
public enum OpenVpnClientStateChange
{
    /// <summary>
    /// Underlying values 0 to 3 follow this order, so reordering changes them.
    /// </summary>
    Connecting,
    Reconnecting,
    Connected,
    Disconnected
}
