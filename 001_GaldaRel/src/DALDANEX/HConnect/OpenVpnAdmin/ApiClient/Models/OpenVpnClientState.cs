namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations;

/// <summary>
/// The state of a VPN client as the OpenVPN admin service reports it.
/// </summary>
public class OpenVpnClientState
{
    /// <summary>
    /// Gets or sets the name of the client (common name of its certificate).
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the virtual address of the client in the VPN.
    /// </summary>
    public string VirtualIpAddress { get; set; }

    /// <summary>
    /// Gets or sets the last change of the connection state of the client.
    /// </summary>
    public OpenVpnClientStateChange StateChange { get; set; }
}
