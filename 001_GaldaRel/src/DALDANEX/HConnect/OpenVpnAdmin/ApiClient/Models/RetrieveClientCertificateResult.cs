namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The result of retrieving the client certificate (configuration) of a VPN client.
/// </summary>
public class RetrieveClientCertificateResult
{
    // TODO(area F): members and implementation (see the callers)
}
