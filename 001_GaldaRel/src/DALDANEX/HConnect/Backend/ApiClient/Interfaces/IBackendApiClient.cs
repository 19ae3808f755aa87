using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.HConnect.Backend.ApiClient.Interfaces;

/// <summary>
/// The REST client of the HConnect backend.
/// </summary>
public interface IBackendApiClient : IApiClient
{
    // TODO(area F): members (see the callers)
}
