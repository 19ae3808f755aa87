using DALDANEX.ApiClient.Interfaces;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;

/// <summary>
/// The REST client of the OpenVPN admin service.
/// </summary>
public interface IOpenVpnAdminApiClient : IApiClient
{
    /// <summary>
    /// Gets all VPN clients currently connected; null on failure.
    /// </summary>
    Task<List<OpenVpnClientState>?> InitialInventoryAsync();

    /// <summary>
    /// Gets the VPN clients whose state changed since the last inventory; null on failure.
    /// </summary>
    Task<List<OpenVpnClientState>?> ChangedInventoryAsync();

    /// <summary>
    /// Gets all clients of the OpenVPN server, OpenVPN Connect clients included; null on failure.
    /// </summary>
    Task<List<OpenVpnClientState>?> TotalRemoteInventoryAsync();

    /// <summary>
    /// Generates the client certificate of a VPN client (the CCU add-on).
    /// </summary>
    Task<GenerateClientCertificateResult> GenerateClientCertificateAsync(string username, string emailAddress, string city, string province, string country,
        string organization, string organizationalUnit);

    /// <summary>
    /// Generates a client certificate of a user for the OpenVPN Connect app.
    /// </summary>
    Task<GenerateClientCertificateResult> GenerateOpenVpnConnectCertificateAsync(string username, string emailAddress, string city, string province, string country,
        string organization, string organizationalUnit);

    /// <summary>
    /// Gets the VPN connection state of a client.
    /// </summary>
    Task<ClientStateModel> GetClientStateAsync(string username);

    /// <summary>
    /// Gets the client configuration (with the certificate) of a VPN client.
    /// </summary>
    Task<RetrieveClientCertificateResult> RetrieveClientCertificateAsync(string username);

    /// <summary>
    /// Gets the OpenVPN Connect profiles of a user.
    /// </summary>
    Task<RetrieveClientCertificateResult> RetrieveOpenVpnConnectCertificateAsync(string username);

    /// <summary>
    /// Revokes the OpenVPN Connect profiles of a user.
    /// </summary>
    Task<RevokeOpenVpnClientResult> RevokeOpenVpnConnectClientAsync(string username);
}
