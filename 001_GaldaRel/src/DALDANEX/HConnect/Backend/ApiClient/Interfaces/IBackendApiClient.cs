using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using GaldaRel;
using GaldaRel.Controllers;
using GaldaRel.Models.Configuration;

namespace DALDANEX.HConnect.Backend.ApiClient.Interfaces;

/// <summary>
/// The REST client of the HConnect backend.
/// </summary>
public interface IBackendApiClient : IApiClient
{
    /// <summary>
    /// Stores the account the requests to the backend are authorized with (basic authorization) and the URL of the backend.
    /// </summary>
    /// <param name="account">The account of the gateway.</param>
    /// <param name="secret">The secret of the account.</param>
    /// <param name="backendUrl">The base URL of the backend; if empty, the configured base URL is used.</param>
    void InitializeAuthorization(string account, string secret, string backendUrl);

    /// <summary>
    /// Tells whether the account of the requests has been stored.
    /// </summary>
    bool AuthorizationInitialized();

    /// <summary>
    /// Gets the client configuration (settings file content) of a user.
    /// </summary>
    Task<CompleteClientConfiguration> GetClientConfigurationAsync(string username, string homematicHostname);

    /// <summary>
    /// Gets the virtual Hue devices of a user; the response carries the JSON <c>{"hueLights":[…]}</c>.
    /// </summary>
    Task<HttpResponseMessage> GetVirtualHueDevicesAsync(string username);

    /// <summary>
    /// Sends a Homematic event of a user.
    /// </summary>
    Task<RouterCommandResponse> SendHomematicEventAsync(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends an event of a watched channel of a user.
    /// </summary>
    Task<RouterCommandResponse> SendWatchableChannelEventAsync(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends a Homematic event of a user that triggers an SMS.
    /// </summary>
    Task<RouterCommandResponse> SendSmsEventAsync(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends an information about the router (gateway).
    /// </summary>
    Task<bool> SendRouterInformationAsync(RouterInformation information);

    /// <summary>
    /// Sends the complete inventory of the VPN clients of a router.
    /// </summary>
    Task<(bool success, string response)> InitialVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients);

    /// <summary>
    /// Sends the complete inventory of the OpenVPN clients of a router.
    /// </summary>
    Task<(bool success, string response)> InitialOpenVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients);

    /// <summary>
    /// Sends the changed VPN clients of a router.
    /// </summary>
    Task<(bool success, string response)> UpdateVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients);

    /// <summary>
    /// Notifies that a client connects too often.
    /// </summary>
    Task<bool> NotifyConnectionFloodingAsync(string username);

    /// <summary>
    /// Sends states of the CCUs of the clients.
    /// </summary>
    Task<bool> SubmitHomematicStatesAsync(HomematicStatusItem[] homematicStates);

    /// <summary>
    /// Sends the log of the events sent to the Alexa Event Gateway.
    /// </summary>
    Task<bool> AlexaEventGatewayEventLogAsync(AlexaEventGatewayEventLogModel eventLog);
}
