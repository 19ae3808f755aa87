namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations;

/// <summary>
/// The endpoints of the OpenVPN admin service (paths in the settings <c>ApiClients:OpenVpnAdminApiClient:Endpoints</c>).
/// </summary>
public enum OpenVpnAdminApiEndpoint
{
    /// <summary>
    /// Per the summary, each member names a settings path, so renaming one means renaming its key.
    /// </summary>
    InitialInventory,
    ChangedInventory,
    TotalRemoteInventory,
    GenerateClientCertificate,
    GenerateOpenVpnConnectCertificate,
    RetrieveClientCertificate,
    RetrieveOpenVpnConnectCertificate,
    RevokeOpenVpnConnectClient,
    ClientState
}
