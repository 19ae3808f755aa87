namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The result of revoking a VPN client.
/// </summary>
public class RevokeOpenVpnClientResult
{
    // TODO(area F): members and implementation (see the callers)
}
