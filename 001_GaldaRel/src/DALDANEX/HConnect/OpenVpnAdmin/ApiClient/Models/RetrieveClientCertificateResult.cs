namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

using System.Collections.Generic;

/// <summary>
/// The result of retrieving the client certificate (configuration) of a VPN client.
/// </summary>
public class RetrieveClientCertificateResult : OpenVpnAdminResult
{
    /// <summary>
    /// Gets or sets the common name of the certificate.
    /// </summary>
    public string CommonName { get; set; }

    /// <summary>
    /// Gets or sets the client configuration (OpenVPN profile with the certificate).
    /// </summary>
    public string ClientConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the client configurations, if the user has several (OpenVPN Connect profiles).
    /// </summary>
    public IEnumerable<RetrieveClientCertificateResult> ClientConfigurations { get; set; }
}
