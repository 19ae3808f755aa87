namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The state of a VPN client as the OpenVPN admin service reports it.
/// </summary>
public class OpenVpnClientState
{
    // TODO(area F): members and implementation (see the callers)
}
