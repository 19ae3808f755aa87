namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The result of generating a client certificate of a VPN client.
/// </summary>
public class GenerateClientCertificateResult : OpenVpnAdminResult
{
}
