using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;

/// <summary>
/// The REST client of the OpenVPN admin service.
/// </summary>
public interface IOpenVpnAdminApiClient : IApiClient
{
    // TODO(area F): members (see the callers)
}
