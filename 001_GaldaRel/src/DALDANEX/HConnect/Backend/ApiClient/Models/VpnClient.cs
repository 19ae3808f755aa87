namespace DALDANEX.HConnect.Backend.ApiClient.Models;

using DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// A VPN client (a CCU connected to the router).
/// </summary>
public class VpnClient
{
    /// <summary>
    /// Gets or sets the name of the user (the common name of the VPN client).
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the virtual address of the client in the VPN (the address of its CCU).
    /// </summary>
    public string VirtualAddress { get; set; }

    /// <summary>
    /// Gets or sets the connection state of the client.
    /// </summary>
    public VpnClientState State { get; set; }
}
