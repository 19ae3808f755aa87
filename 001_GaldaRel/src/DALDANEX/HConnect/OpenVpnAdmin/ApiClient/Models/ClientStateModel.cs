namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The VPN connection state of a client.
/// </summary>
public class ClientStateModel
{
    // TODO(area F): members and implementation (see the callers)
}
