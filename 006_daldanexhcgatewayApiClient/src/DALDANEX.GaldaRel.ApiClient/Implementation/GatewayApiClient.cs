/*
 * Calls a remote gateway service over HTTP. DefaultEndpoints ties each GatewayApiEndpoint value to
 * a relative path. Each method then builds a request from the caller's GatewayApiRequest (base
 * URL, bearer token, extra headers), adds query parameters or an object body, and sends it as a
 * GET or POST to one endpoint value. The typed result is then unwrapped. Some calls register a
 * fallback result for unauthorized responses. Others turn failure into a fixed status or an empty
 * sequence. The rest pass on whatever Result() returns.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Models;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;

namespace DALDANEX.GaldaRel.ApiClient.Implementation;

internal class GatewayApiClient : ApiClient<GatewayApiEndpoint>, IGatewayApiClient
{
    public GatewayApiClient(IServiceProvider serviceProvider) 
        : base(serviceProvider)
    {
    }

    /// <summary>
    /// Thirteen endpoint values are mapped here, one per value that the methods below send to; a
    /// call to an unmapped value has no path from this list.
    /// </summary>
    protected override IEnumerable<ApiClientEndpoint> DefaultEndpoints()
    {
        return new List<ApiClientEndpoint>
               {
                   ApiClientEndpoint.For(GatewayApiEndpoint.GetValidScopes, path: $"/Configuration/ValidScopes"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.UpdateAlexaEventgatewayAccessToken, path: $"/AccessToken/Alexa/Eventgateway"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.GetHomematicPrograms, path: $"Configuration/Homematic/Programs"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.ExposeDevices, path: $"Gateway/Alexa/ExposeDevices"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.ExposeDevice, path: $"Gateway/Alexa/ExposeDevice"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.DeleteDevices, path: $"Gateway/Alexa/DeleteDevices"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.DeleteDevice, path: $"Gateway/Alexa/DeleteDevice"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.InitializeGateway, path: $"Gateway/Configure/Initialize"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.Reconnect, path: $"Gateway/Configure/Reconnect"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.DeletableDevices, path: $"Gateway/Alexa/DeletableDevices"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.DeleteSelectedDevices, path: $"Gateway/Alexa/DeleteSelectedDevices"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.AddXmlApiAuthorization, path: $"Gateway/CentralUnit/AddXmlApiAuthorization"),
                   ApiClientEndpoint.For(GatewayApiEndpoint.DoorbellEventSourceDeviceChannelDatapoints, path: $"Gateway/Homematic/DoorbellEventSourceDeviceChannelDatapoints")
               };
    }

    /// <inheritdoc />
    protected override LogConfiguration DefaultLogConfiguration() =>
        LogConfiguration.DefaultMinimal;

    /// <summary>
    /// Sends the authorized CCU URL in the request body instead of as a query parameter.
    /// </summary>
    public async Task<AddXmlApiAuthorizationRequestResult> AddXmlApiAuthorizationAsync(GatewayApiRequest apiRequest, string authorizedCcuUrl)
    {
        var response = await this.ClientRequest<AddXmlApiAuthorizationRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .WithObjectData(new AddXmlApiAuthorizationRequest
                                                 {
                                                     AuthorizedCcuUrl = authorizedCcuUrl
                                                 })
                                .PostAsync(GatewayApiEndpoint.AddXmlApiAuthorization);

        // Any unsuccessful response, whatever its cause, is reported to the caller as
        // RemoteNotFound rather than passed through.
        if (response.Success == false)
        {
            return new AddXmlApiAuthorizationRequestResult
                   {
                       Status = Homematic.ApiClient.Enumerations.XmlApiResultStatus.RemoteNotFound
                   };
        }

        return response.Result();
    }
    
    /// <summary>
    /// The username travels as a query parameter; an unauthorized reply is mapped to the result
    /// built by InitializeGatewayRequestResult.ForUnauthorizedRequest.
    /// </summary>
    public async Task<InitializeGatewayRequestResult> InitializeGatewayAsync(GatewayApiRequest apiRequest, string username)
    {
        // The query parameter is added before the base URL is set, so this builder does not depend
        // on the order of these calls.
        var response = await this.ClientRequest<InitializeGatewayRequestResult>()
                                 .WithQueryParameter("username", username)
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .OnNotAuthorized(InitializeGatewayRequestResult.ForUnauthorizedRequest)
                                 .GetAsync(GatewayApiEndpoint.InitializeGateway);

        return response.Result();
    }

    /// <summary>
    /// Same request as ExposeDevicesAsync plus a deviceAddress parameter, sent to the single-device
    /// endpoint.
    /// </summary>
    public async Task<ExposeDevicesRequestResult> ExposeDeviceAsync(GatewayApiRequest apiRequest, string eventSourceDescription, string deviceAddress, string? forScopedUsername = null, string? scopes = null, bool includeSentEvents = false)
    {
        // bool.ToString makes includeSentEvents arrive as "True" or "False"; forScopedUsername and
        // scopes are passed even when they are null.
        var response = await this.ClientRequest<ExposeDevicesRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithQueryParameter("includeSendEvents", includeSentEvents.ToString())
                                 .WithQueryParameter("deviceAddress", deviceAddress)
                                 .WithQueryParameter("eventSourceDescription", eventSourceDescription)
                                 .WithQueryParameter("forScopedUsername", forScopedUsername)
                                 .WithQueryParameter("scopes", scopes)
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .OnNotAuthorized(ExposeDevicesRequestResult.ForUnauthorizedRequest)
                                 .GetAsync(GatewayApiEndpoint.ExposeDevice);

        // An unauthorized reply yields the result from
        // ExposeDevicesRequestResult.ForUnauthorizedRequest instead of the server's body.
        return response.Result();
    }
    
    /// <summary>
    /// Exposes every device the gateway offers for the given event source description, optionally
    /// limited by scoped user and scopes.
    /// </summary>
    public async Task<ExposeDevicesRequestResult> ExposeDevicesAsync(GatewayApiRequest apiRequest, string eventSourceDescription, string? forScopedUsername = null, string? scopes = null, bool includeSentEvents = false)
    {
        var response = await this.ClientRequest<ExposeDevicesRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithQueryParameter("includeSendEvents", includeSentEvents.ToString())
                                 .WithQueryParameter("eventSourceDescription", eventSourceDescription)
                                 .WithQueryParameter("forScopedUsername", forScopedUsername)
                                 .WithQueryParameter("scopes", scopes)
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .OnNotAuthorized(ExposeDevicesRequestResult.ForUnauthorizedRequest)
                                 .GetAsync(GatewayApiEndpoint.ExposeDevices);

        return response.Result();
    }

    /// <summary>
    /// No unauthorized handler is registered here, so the result may be null and callers must check
    /// it.
    /// </summary>
    public async Task<IEnumerable<DeletableDevice>?> DeletableDevicesAsync(GatewayApiRequest apiRequest)
    {
        var response = await this.ClientRequest<IEnumerable<DeletableDevice>>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.DeletableDevices);

        return response.Result();
    }
    
    /// <summary>
    /// Deletes one device by address; scopedUsers and scopedUsersOnly are sent as query text, the
    /// flag as "True" or "False".
    /// </summary>
    public async Task<DeleteDevicesRequestResult> DeleteDeviceAsync(GatewayApiRequest apiRequest, string scopedUsers, bool scopedUsersOnly, string deviceAddress, bool includeSentEvents = false)
    {
        var response = await this.ClientRequest<DeleteDevicesRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithQueryParameter("includeSendEvents", includeSentEvents.ToString())
                                 .WithQueryParameter("deviceAddress", deviceAddress)
                                 .WithQueryParameter("scopedUsers", scopedUsers)
                                 .WithQueryParameter("scopedUsersOnly", scopedUsersOnly.ToString())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.DeleteDevice);
        
        return response.Result();
    }
    
    /// <summary>
    /// Same as DeleteDeviceAsync without a device address, aimed at the endpoint that deletes all
    /// devices in scope.
    /// </summary>
    public async Task<DeleteDevicesRequestResult> DeleteDevicesAsync(GatewayApiRequest apiRequest, string scopedUsers, bool scopedUsersOnly, bool includeSentEvents = false)
    {
        var response = await this.ClientRequest<DeleteDevicesRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithQueryParameter("includeSendEvents", includeSentEvents.ToString())
                                 .WithQueryParameter("scopedUsers", scopedUsers)
                                 .WithQueryParameter("scopedUsersOnly", scopedUsersOnly.ToString())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.DeleteDevices);
        
        return response.Result();
    }

    /// <inheritdoc />
    public async Task<DeleteDevicesRequestResult> DeleteDevicesAsync(GatewayApiRequest apiRequest, string scopedUsers, bool scopedUsersOnly, IEnumerable<DeletableDevice> devicesToDelete)
    {
        // This is the only call that posts a device list as the body. It is also the only one that
        // sets its own request timeout, 180_000, overriding whatever default the base class uses.
        var response = await this.ClientRequest<DeleteDevicesRequestResult>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithRequestTimeout(180_000)
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .WithQueryParameter("scopedUsers", scopedUsers)
                                 .WithQueryParameter("scopedUsersOnly", scopedUsersOnly.ToString())
                                 .WithObjectData(devicesToDelete)
                                 .PostAsync(GatewayApiEndpoint.DeleteSelectedDevices);
        
        return response.Result();
    }

    /// <summary>
    /// Returns null when Result() yields none; no unauthorized fallback is set.
    /// </summary>
    public async Task<ValidScopesDto?> GetValidScopesAsync(GatewayApiRequest apiRequest)
    {
        var response = await this.ClientRequest<ValidScopesDto>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.GetValidScopes);

        return response.Result();
    }

    /// <summary>
    /// Programs are read from the gateway's Homematic configuration path; the list may be null.
    /// </summary>
    public async Task<IEnumerable<HomematicProgram>?> GetHomematicProgramsAsync(GatewayApiRequest apiRequest)
    {
        var response = await this.ClientRequest<IEnumerable<HomematicProgram>>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.GetHomematicPrograms);

        return response.Result();
    }

    public async Task<IEnumerable<DoorbellEventSourceDeviceChannelDatapoint>> GetDoorbellEventSourceDatapoints(GatewayApiRequest apiRequest)
    {
        var response = await this.ClientRequest<IEnumerable<DoorbellEventSourceDeviceChannelDatapoint>>()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithHeaders(apiRequest.GetHeaders())
                                 .GetAsync(GatewayApiEndpoint.DoorbellEventSourceDeviceChannelDatapoints);
     
        // A null result is replaced by an empty sequence, so unlike the other list calls this one
        // never returns null.
        return response.Result() ?? Enumerable.Empty<DoorbellEventSourceDeviceChannelDatapoint>();
    }

    /// <summary>
    /// Each string argument is checked before any request is built, so a null throws
    /// ArgumentNullException without contacting the server; expiration and connectedAccountId are
    /// not checked.
    /// </summary>
    public async Task<bool> UpdateAlexaEventgatewayAccessTokenAsync(GatewayApiRequest apiRequest, string username, string emailAddress, string accessToken, string refreshToken, string clientId, string clientSecret, DateTime expiration, int? connectedAccountId)
    {
        if (username is null)
        {
            throw new ArgumentNullException(nameof(username));
        }
        
        if (emailAddress is null)
        {
            throw new ArgumentNullException(nameof(emailAddress));
        }

        if (accessToken is null)
        {
            throw new ArgumentNullException(nameof(accessToken));
        }

        if (refreshToken is null)
        {
            throw new ArgumentNullException(nameof(refreshToken));
        }

        if (clientId is null)
        {
            throw new ArgumentNullException(nameof(clientId));
        }

        if (clientSecret is null)
        {
            throw new ArgumentNullException(nameof(clientSecret));
        }
        
        // The payload carries the credentials and expiry; connectedAccountId stays null when not
        // given.
        var payload = new HConnectAlexaEventgatewayAccessToken
                      {
                          Username = username,
                          AccessToken = accessToken,
                          RefreshToken = refreshToken,
                          ClientId = clientId,
                          ClientSecret = clientSecret,
                          AccessTokenExpires = expiration,
                          ConnectedAccountId = connectedAccountId
                      };

        // Unlike most calls here, no extra headers from apiRequest are added; only base URL,
        // bearer token and body.
        var response = await ClientRequest()
                            .UseBaseUrl(apiRequest.GetBaseUrl())
                            .UseBearerAuthorization(apiRequest.GetAccessToken())
                            .WithObjectData(payload)
                            .PostAsync(GatewayApiEndpoint.UpdateAlexaEventgatewayAccessToken);

        // The boolean answer comes straight from Result() on the untyped request.
        return response.Result();
    }
    
    /// <summary>
    /// Overload without an email address; it applies the same null checks and builds the same
    /// payload and POST.
    /// </summary>
    public async Task<bool> UpdateAlexaEventgatewayAccessTokenAsync(GatewayApiRequest apiRequest, string username, string accessToken, string refreshToken, string clientId, string clientSecret, DateTime expiration, int? connectedAccountId)
    {
        if (username is null)
        {
            throw new ArgumentNullException(nameof(username));
        }

        if (accessToken is null)
        {
            throw new ArgumentNullException(nameof(accessToken));
        }

        if (refreshToken is null)
        {
            throw new ArgumentNullException(nameof(refreshToken));
        }

        if (clientId is null)
        {
            throw new ArgumentNullException(nameof(clientId));
        }

        if (clientSecret is null)
        {
            throw new ArgumentNullException(nameof(clientSecret));
        }
        
        var payload = new HConnectAlexaEventgatewayAccessToken
                      {
                          Username = username,
                          AccessToken = accessToken,
                          RefreshToken = refreshToken,
                          ClientId = clientId,
                          ClientSecret = clientSecret,
                          AccessTokenExpires = expiration,
                          ConnectedAccountId = connectedAccountId
                      };

        var response = await this.ClientRequest()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .UseBearerAuthorization(apiRequest.GetAccessToken())
                                 .WithObjectData(payload)
                                 .PostAsync(GatewayApiEndpoint.UpdateAlexaEventgatewayAccessToken);

        return response.Result();
    }

    public async Task<bool> ReconnectAsync(GatewayApiRequest apiRequest)
    {
        // Only the base URL is taken from apiRequest; no bearer token or headers are sent, and
        // AsTrustedClient is applied instead.
        var response = await this.ClientRequest()
                                 .AsTrustedClient()
                                 .UseBaseUrl(apiRequest.GetBaseUrl())
                                 .GetAsync(GatewayApiEndpoint.Reconnect);
        
        // True or false as returned by Result() for the reconnect GET.
        return response.Result();
    }
}
