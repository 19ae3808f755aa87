/*
 * Declares the asynchronous calls of a client for the gateway's own API. Each call takes a
 * GatewayApiRequest first, followed by values specific to the operation such as a username, a
 * device address or tokens. Results come back as typed result objects, as nullable collections or
 * DTOs, or as a bool for the token update and the reconnect.
 */
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Models;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;

namespace DALDANEX.GaldaRel.ApiClient.Interfaces;

/// <summary>
/// The client of the gateway's own API (used by the HConnect portal).
/// </summary>
public interface IGatewayApiClient : IApiClient
{
    Task<AddXmlApiAuthorizationRequestResult> AddXmlApiAuthorizationAsync(GatewayApiRequest apiRequest, string authorizedCcuUrl);

    Task<InitializeGatewayRequestResult> InitializeGatewayAsync(GatewayApiRequest apiRequest, string username);

    /// <summary>
    /// Only the request and the event source description are required: the scoped username and the
    /// scopes default to null, and includeSentEvents defaults to false.
    /// </summary>
    Task<ExposeDevicesRequestResult> ExposeDevicesAsync(GatewayApiRequest apiRequest, string eventSourceDescription, string? forScopedUsername = null, string? scopes = null, bool includeSentEvents = false);

    Task<IEnumerable<DeletableDevice>?> DeletableDevicesAsync(GatewayApiRequest apiRequest);

    Task<DeleteDevicesRequestResult> DeleteDeviceAsync(GatewayApiRequest apiRequest, string scopedUsers, bool scopedUsersOnly, string deviceAddress, bool includeSentEvents = false);

    Task<ValidScopesDto?> GetValidScopesAsync(GatewayApiRequest apiRequest);

    Task<IEnumerable<HomematicProgram>?> GetHomematicProgramsAsync(GatewayApiRequest apiRequest);

    /// <summary>
    /// Unlike the other list and DTO getters, this result is not nullable and the name has no Async
    /// suffix, so callers need no null check here.
    /// </summary>
    Task<IEnumerable<DoorbellEventSourceDeviceChannelDatapoint>> GetDoorbellEventSourceDatapoints(GatewayApiRequest apiRequest);

    Task<bool> UpdateAlexaEventgatewayAccessTokenAsync(GatewayApiRequest apiRequest, string username, string accessToken, string refreshToken, string clientId, string clientSecret, DateTime expiration, int? connectedAccountId);

    Task<bool> ReconnectAsync(GatewayApiRequest apiRequest);
}
