namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The result of revoking a VPN client.
/// </summary>
public class RevokeOpenVpnClientResult : OpenVpnAdminResult
{
}
