namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The VPN connection state of a client.
/// </summary>
public class ClientStateModel
{
    /// <summary>
    /// Gets or sets the name of the client.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the client is connected.
    /// </summary>
    public bool Connected { get; set; }

    /// <summary>
    /// Gets or sets the virtual address of the client in the VPN.
    /// </summary>
    public string VirtualIpAddress { get; set; }

    /// <summary>
    /// Gets or sets the failure of the connectivity test.
    /// </summary>
    public string Failure { get; set; }
}
