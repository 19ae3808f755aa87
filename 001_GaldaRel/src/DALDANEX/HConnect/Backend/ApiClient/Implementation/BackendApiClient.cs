/*
 * Wraps the backend's REST endpoints in typed methods; each builds a request, sends it and turns
 * the outcome into a result the caller can test, such as a flag, a failure message or a status
 * code. InitializeAuthorization stores an account, a secret and an optional base URL under one key
 * of the client data. Every request then goes through Request, which reads that entry and applies
 * basic authorization and the URL override when they are present. Calls made before
 * InitializeAuthorization still go out, but without basic authorization and with the base URL of
 * the settings.
 */
using System.Net;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using GaldaRel;
using GaldaRel.Controllers;
using GaldaRel.Models.Configuration;

namespace DALDANEX.HConnect.Backend.ApiClient.Implementation;

/// <summary>
/// The REST client of the HConnect backend. The paths of the endpoints and the base URL come from the settings
/// <c>ApiClients:BackendApiClient</c>; the requests carry the basic authorization of the gateway's account.
/// </summary>
internal class BackendApiClient : ApiClient<BackendApiEndpoint>, IBackendApiClient
{
    /// <summary>
    /// Key of the client data under which InitializeAuthorization stores the BackendAuthorization,
    /// and from which Request and AuthorizationInitialized read it back.
    /// </summary>
    private const string AuthorizationKey = "Authorization";

    public BackendApiClient(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <inheritdoc />
    protected override LogConfiguration DefaultLogConfiguration() =>
        LogConfiguration.DefaultMinimal;

    /// <inheritdoc />
    public void InitializeAuthorization(string account, string secret, string backendUrl)
    {
        // An empty or null backend URL is stored as null, so Request keeps the base URL of the
        // settings; a non-empty URL replaces it for every later request.
        StoreApiClientData(AuthorizationKey, new BackendAuthorization(account, secret, string.IsNullOrEmpty(backendUrl) ? null : backendUrl));
    }

    /// <inheritdoc />
    public bool AuthorizationInitialized() => ApiClientData<BackendAuthorization>(AuthorizationKey) != null;

    /// <inheritdoc />
    public async Task<CompleteClientConfiguration> GetClientConfigurationAsync(string username, string homematicHostname)
    {
        var response = await Request<CompleteClientConfiguration>()
                             .WithQueryParameter("username", username)
                             .WithQueryParameter("homematicHostname", homematicHostname)
                             .GetAsync(BackendApiEndpoint.ClientConfiguration);

        // A successful call with an empty body also counts as a failure, so callers get a
        // configuration whose HasFailure they can test instead of a null.
        if (!response.Success || response.ResponseModel == null)
        {
            return new CompleteClientConfiguration { HasFailure = true, FailureMessage = response.FailureMessage ?? "The backend sent no client configuration" };
        }

        return response.ResponseModel;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> GetVirtualHueDevicesAsync(string username)
    {
        var response = await Request<string>()
                             .WithQueryParameter("username", username)
                             .GetAsync(BackendApiEndpoint.VirtualHueDevices);

        if (!response.Success)
        {
            // A status code of default(HttpStatusCode), that is 0, means no status was recorded
            // for the request, and it is replaced by 503 ServiceUnavailable. Any other code is
            // passed through, with the failure message as the reason phrase.
            return new HttpResponseMessage(response.RequestStatusCode == default ? HttpStatusCode.ServiceUnavailable : response.RequestStatusCode)
            {
                ReasonPhrase = response.FailureMessage
            };
        }

        // On success the body is passed through as JSON; a null body becomes an object with an
        // empty hueLights array, so the caller still gets parseable content.
        return new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(response.ResponseModel ?? "{\"hueLights\":[]}", System.Text.Encoding.UTF8, "application/json")
        };
    }

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendHomematicEventAsync(string username, HomematicEvent homematicEvent)
        => SendEventAsync(BackendApiEndpoint.HomematicEvent, new { Username = username, Event = EventData(homematicEvent) });

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendWatchableChannelEventAsync(string username, HomematicEvent homematicEvent)
        => SendEventAsync(BackendApiEndpoint.WatchedChannelEvent, new { Username = username, Event = EventData(homematicEvent) });

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendSmsEventAsync(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent)
        => SendEventAsync(BackendApiEndpoint.SmsEvent, new { Username = username, SmsEvent = smsEvent, Event = EventData(homematicEvent) });

    /// <inheritdoc />
    public Task<bool> SendRouterInformationAsync(RouterInformation information)
        => PostAsync(BackendApiEndpoint.RouterInformation, information);

    /// <inheritdoc />
    public Task<(bool success, string response)> InitialVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients)
        => SendInventoryAsync(BackendApiEndpoint.InitialVpnClientInventory, routerId, vpnClients);

    /// <inheritdoc />
    public Task<(bool success, string response)> InitialOpenVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients)
        => SendInventoryAsync(BackendApiEndpoint.InitialOpenVpnClientInventory, routerId, vpnClients);

    /// <inheritdoc />
    public Task<(bool success, string response)> UpdateVpnClientInventoryAsync(string routerId, List<VpnClient> vpnClients)
        => SendInventoryAsync(BackendApiEndpoint.UpdateVpnClientInventory, routerId, vpnClients);

    /// <inheritdoc />
    public async Task<bool> NotifyConnectionFloodingAsync(string username)
    {
        // The username goes both into the query and into the JSON body; only the success flag is
        // returned.
        var response = await Request<NoContentResponse>()
                             .WithQueryParameter("username", username)
                             .WithObjectData(new { Username = username })
                             .PostAsync(BackendApiEndpoint.ConnectionFlooding);

        return response.Success;
    }

    /// <inheritdoc />
    public Task<bool> SubmitHomematicStatesAsync(HomematicStatusItem[] homematicStates)
        => PostAsync(BackendApiEndpoint.HomematicStates, homematicStates);

    /// <inheritdoc />
    public Task<bool> AlexaEventGatewayEventLogAsync(AlexaEventGatewayEventLogModel eventLog)
        => PostAsync(BackendApiEndpoint.AlexaEventGatewayEventLog, eventLog);

    /// <summary>
    /// Prepares a request with the stored authorization and backend URL.
    /// </summary>
    private IRequestAccessor<TResponse, BackendApiEndpoint> Request<TResponse>()
    {
        // Starts from the client's default request; each part of the stored authorization is
        // applied only when it is present.
        var request = ClientRequest<TResponse>();
        var authorization = ApiClientData<BackendAuthorization>(AuthorizationKey);
        // Without a stored authorization the request goes out as the settings configure it: no
        // basic authorization and the default base URL.
        if (authorization == null)
        {
            return request;
        }

        // An empty account skips basic authorization, but the URL override below still applies; a
        // null secret is sent as an empty password.
        if (!string.IsNullOrEmpty(authorization.Account))
        {
            request = request.UseBasicAuthorization(authorization.Account, authorization.Secret ?? "");
        }

        return authorization.BackendUrl == null ? request : request.UseBaseUrl(authorization.BackendUrl);
    }

    /// <summary>
    /// Posts the data as JSON and reports only whether the request succeeded; any response body is
    /// ignored.
    /// </summary>
    private async Task<bool> PostAsync(BackendApiEndpoint endpoint, object data)
        => (await Request<NoContentResponse>().WithObjectData(data).PostAsync(endpoint)).Success;

    /// <summary>
    /// Turns the outcome of an event post into a RouterCommandResponse: HasFailure mirrors the
    /// failed request, and FailureMessage is set only on failure.
    /// </summary>
    private async Task<RouterCommandResponse> SendEventAsync(BackendApiEndpoint endpoint, object eventData)
    {
        var response = await Request<NoContentResponse>()
                             .WithObjectData(eventData)
                             .PostAsync(endpoint);

        return new RouterCommandResponse { HasFailure = !response.Success, FailureMessage = response.Success ? null : response.FailureMessage };
    }

    /// <summary>
    /// Sends the VPN clients as the JSON body with the router id as a query parameter. The tuple
    /// holds the response text on success or the failure message otherwise, with null replaced by
    /// an empty string in both cases.
    /// </summary>
    private async Task<(bool success, string response)> SendInventoryAsync(BackendApiEndpoint endpoint, string routerId, List<VpnClient> vpnClients)
    {
        var response = await Request<string>()
                             .WithQueryParameter("routerId", routerId)
                             .WithObjectData(vpnClients)
                             .PostAsync(endpoint);

        return response.Success ? (true, response.ResponseModel ?? "") : (false, response.FailureMessage ?? "");
    }

    /// <summary>
    /// The fields of a Homematic event sent to the backend.
    /// </summary>
    private static object EventData(HomematicEvent homematicEvent) => new
    {
        homematicEvent.EventTime,
        homematicEvent.InterfaceIdentifier,
        homematicEvent.DeviceAddress,
        homematicEvent.Channelname,
        homematicEvent.Devicename,
        homematicEvent.EventKey,
        homematicEvent.EventValue,
        homematicEvent.EventValueType,
        homematicEvent.Eventname,
        homematicEvent.StatelistValue
    };

    /// <summary>
    /// The account and backend URL the requests are sent with.
    /// </summary>
    private sealed record BackendAuthorization(string Account, string Secret, string? BackendUrl);
}
