/*
 * Sends a single smart home event to the Alexa event gateway. The event is first checked for a
 * usable shape, then against the token manager's no-token cache, and then the token itself is
 * fetched. The endpoint, directive header, context and payload are assembled into a change report
 * envelope, which is posted through an API client resolved from the service provider. Every
 * outcome, including early rejections and exceptions, is wrapped by the local LogAndResult helper,
 * which can also attach an EventGatewayLog for a caller-supplied source id. The bearer token is
 * copied into the endpoint scope and, optionally, into a caller scope, and is cleared from both
 * once the gateway has answered.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.Amazon.Alexa.Models.Events.Interfaces;
using DALDANEX.DependencyInjection.Attributes;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.Controller;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Gateway;

[AutoRegisterSingleton(typeof(IAlexaEventGateway))]
public class AlexaEventGateway : IAlexaEventGateway
{
    private IAlexaEventgatewayAccessTokenManager EventgatewayAccessTokenManager { get; }

    private ILogger<AlexaEventGateway> Logger { get; }

    private IServiceProvider ServiceProvider { get; }

    public AlexaEventGateway(IAlexaEventgatewayAccessTokenManager eventgatewayAccessTokenManager, ILogger<AlexaEventGateway> logger, IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        EventgatewayAccessTokenManager = eventgatewayAccessTokenManager ?? throw new ArgumentNullException(nameof(eventgatewayAccessTokenManager));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Builds the endpoint that carries the bearer token in its scope. The appliance id is assigned
    /// through a cast to SmartHomeRequestEndpointId after construction.
    /// </summary>
    private static SmartHomeRequestEndpoint GetEndpoint(string accessToken, string applianceId)
    {
        var endpoint = new SmartHomeRequestEndpoint
        {
            Scope = new SmartHomeRequestScope
            {
                AuthorizationType = "BearerToken",
                AuthorizationToken = accessToken
            }
        };

        ((SmartHomeRequestEndpointId)endpoint).EndpointId = applianceId;

        return endpoint;
    }

    /// <summary>
    /// Of the listed types, only DeferredChangeReport requires a context. Undefined and any other
    /// value fall to the default, false.
    /// </summary>
    private static bool NeedsContext(ISendAlexaGatewayEvent sendEvent) => sendEvent.EventType switch
    {
        AlexaEventGatewayEventType.ProactivelyReportedChangeReport => false,
        AlexaEventGatewayEventType.DeferredChangeReport => true,
        AlexaEventGatewayEventType.DoorbellPressEvent => false,
        AlexaEventGatewayEventType.DeleteReport => false,
        AlexaEventGatewayEventType.AddOrUpdateReport => false,

        _ => false
    };

    /// <summary>
    /// Only DeferredChangeReport needs a correlation token, because its header is built from
    /// alexaEvent.CorrellationToken below.
    /// </summary>
    private static bool NeedsCorrelationToken(ISendAlexaGatewayEvent sendEvent) => sendEvent.EventType switch
    {
        AlexaEventGatewayEventType.ProactivelyReportedChangeReport => false,
        AlexaEventGatewayEventType.DeferredChangeReport => true,
        AlexaEventGatewayEventType.DoorbellPressEvent => false,
        AlexaEventGatewayEventType.DeleteReport => false,
        AlexaEventGatewayEventType.AddOrUpdateReport => false,

        _ => false
    };

    /// <summary>
    /// Picks the header type from the event type. Undefined and unlisted values throw. Because this
    /// runs inside the try block of SendEventAsync, those exceptions end up as an InternalError
    /// result.
    /// </summary>
    private static IAlexaDirectiveHeader AlexaEventDirectiveHeader(ISendAlexaGatewayEvent alexaEvent) =>
        alexaEvent.EventType switch
        {
            AlexaEventGatewayEventType.Undefined => throw new Exception("Illegal EventType"),
            AlexaEventGatewayEventType.ProactivelyReportedChangeReport => new AlexaChangeReportDirectiveHeader(),

            AlexaEventGatewayEventType.DoorbellPressEvent => new AlexaDoorbellPressEventDirectiveHeader(),

            AlexaEventGatewayEventType.DeferredChangeReport => new AlexaDeferredChangeReportDirectiveHeader(alexaEvent.CorrellationToken),

            AlexaEventGatewayEventType.AddOrUpdateReport => new AlexaAddOrUpdateReportDirectiveHeader(),

            AlexaEventGatewayEventType.DeleteReport => new AlexaDeleteReportDirectiveHeader(),

            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Checks run in order and the first failure sets the status. An Undefined event type is only
    /// logged here and does not fail validation; it later reaches the header builder, which throws.
    /// </summary>
    private bool IsValidEvent(ISendAlexaGatewayEvent alexaEvent, out AlexaEventGatewayStatus status)
    {
        status = AlexaEventGatewayStatus.Accepted;

        if (alexaEvent.EventType == AlexaEventGatewayEventType.Undefined)
        {
            Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> EventType not supported", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
        }

        // DeleteReport and AddOrUpdateReport may omit the appliance id, since the endpoint is
        // removed from these two event types before sending.
        if (alexaEvent.EventType != AlexaEventGatewayEventType.DeleteReport && alexaEvent.EventType != AlexaEventGatewayEventType.AddOrUpdateReport && string.IsNullOrEmpty(alexaEvent.ApplianceId))
        {
            Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> No ApplianceId submitted", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
            status = AlexaEventGatewayStatus.InvalidApplianceId;

            return false;
        }

        if (string.IsNullOrEmpty(alexaEvent.Receiver))
        {
            Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> No receiver specified", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
            status = AlexaEventGatewayStatus.InvalidReceiver;

            return false;
        }

        if (NeedsContext(alexaEvent) && alexaEvent.EventContext == null)
        {
            Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> No context submitted", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
            status = AlexaEventGatewayStatus.MissingContext;

            return false;
        }

        if (NeedsCorrelationToken(alexaEvent) && string.IsNullOrEmpty(alexaEvent.CorrellationToken))
        {
            Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> No correlation available", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
            status = AlexaEventGatewayStatus.MissingCorrelation;

            return false;
        }

        // A missing payload is the last check, so an event that has several problems reports the
        // earliest one above instead.
        if (alexaEvent.Payload != null)
            return true;

        Logger.LogWarning("'{EventType}' event malformed for '{Appliance}@{User}' ==> No payload submitted", $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver);
        status = AlexaEventGatewayStatus.InvalidPayload;

        return false;
    }

    /// <summary>
    /// Returns a fresh bearer scope with no token set. A caller can pass it as withRequestScope to
    /// see the token while the send is in progress.
    /// </summary>
    public SmartHomeRequestScope GetRequestScope() => new()
    {
        AuthorizationType = "BearerToken"
    };

    /// <summary>
    /// When collectErrorsOnly is true, the method returns NotSent before any validation or token
    /// lookup.
    /// </summary>
    public async Task<AlexaEventGatewayResult> SendEventAsync(bool collectErrorsOnly, ISendAlexaGatewayEvent alexaEvent, SmartHomeRequestScope withRequestScope = null, bool logNoTokenAvailable = false, Guid? exposeLogsSourceId = null, ICollection<AlexaSmartHomeEndpoint> exposeDevicesSource = null)
    {
        if (collectErrorsOnly)
            return LogAndResult(AlexaEventGatewayStatus.NotSent);

        if (!IsValidEvent(alexaEvent, out var status))
            return LogAndResult(status);

        // This cheap check against the no-token cache avoids a token fetch for accounts already
        // marked. The warning is written only when the caller asks for it.
        if (EventgatewayAccessTokenManager.IsAccountKnownToHaveNoToken(alexaEvent.Receiver, alexaEvent.ConnectedAccountId))
        {
            if (logNoTokenAvailable)
                Logger.LogWarning("[{EventType}] Unable to send event for '{Appliance}@{User}.{ConnectedAccount}'. Receiver is known to have no access token for alexa event gateway",
                                  $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver, alexaEvent.ConnectedAccountId ?? 0);

            return LogAndResult(AlexaEventGatewayStatus.ReceiverMissingToken);
        }

        // When any of the debug switches applies, the success log is raised from Trace to Debug.
        var debug = AlexaEventGatewayDebugSettings.DebugAlexaEvents || AlexaEventGatewayDebugSettings.EnabledForUser(alexaEvent.Receiver) || AlexaEventGatewayDebugSettings.EnabledFor(alexaEvent.ApplianceId);

        // Declared outside the try block so that the catch block can attach whatever envelope was
        // built before the exception.
        AlexaDefaultConnectedHomeChangeReportEvent toSend = null;

        try
        {
            // On failure, the token manager's TokenFailure is converted to a gateway status for
            // the result.
            if (!EventgatewayAccessTokenManager.TryGetEventGatewayAccessToken(alexaEvent.Receiver, alexaEvent.ConnectedAccountId, out var token, out var failure))
            {
                Logger.LogWarning("[{EventType}] Unable to send event for '{Appliance}@{User}.{ConnectedAccount}'. Authentication failed: {Failure}",
                                  $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver, alexaEvent.ConnectedAccountId ?? 0, failure);

                return LogAndResult(failure.ToEventGatewayStatus());
            }

            var alexaHeader = AlexaEventDirectiveHeader(alexaEvent);

            var toSendEndpoint = GetEndpoint(token.AccessToken, alexaEvent.ApplianceId);
            // A null context gives a null context in the envelope. A non-null context must be
            // castable to an enumerable of report properties, or the cast throws into the catch
            // block.
            var toSendContext = alexaEvent.EventContext == null ? null : new AlexaDefaultConnectedHomeResultContext((IEnumerable<AlexaResponseReportProperties>)alexaEvent.EventContext);
            var toSendEvent = new AlexaDefaultConnectedHomeResultEvent(alexaHeader, toSendEndpoint, alexaEvent.Payload);

            // Copies the bearer type and token into the caller's scope object. The token is
            // cleared again before the accepted and rejected results are returned.
            if (withRequestScope != null)
            {
                withRequestScope.AuthorizationType = toSendEndpoint.Scope.AuthorizationType;
                withRequestScope.AuthorizationToken = toSendEndpoint.Scope.AuthorizationToken;
            }

            switch (alexaEvent.EventType)
            {
                // For these two types the endpoint is set to null on the event only.
                // toSendEndpoint still holds the scope that is cleared below.
                case AlexaEventGatewayEventType.AddOrUpdateReport:
                case AlexaEventGatewayEventType.DeleteReport:
                    toSendEvent.Endpoint = null; //no Endpoint in: - AddOrUpdateReportEvent.Event.Endpoint - DeleteReportEvent.Event.Endpoint
                    break;
            }

            toSend = new AlexaDefaultConnectedHomeChangeReportEvent { AlexaDefaultConnectedHomeResultContext = toSendContext, AlexaDefaultConnectedHomeResultEvent = toSendEvent };

            // The API client is resolved on each call instead of being injected through the
            // constructor.
            var apiClient = ServiceProvider.GetRequiredService<IAlexaEventGatewayApiClient>();
            // Returns the mapped status, the raw HTTP status code and the response body. The last
            // two are used only on the failure path.
            var (statusCode, statusCodeInt, apiResponse) = await apiClient.SendEventAsync(toSend, token.AccessToken);

            if (statusCode == AlexaEventGatewayStatus.Accepted)
            {
                // Clearing the token before serializing means NullValueHandling.Ignore leaves it
                // out of the logged JSON.
                if (toSendEndpoint?.Scope != null)
                    toSendEndpoint.Scope.AuthorizationToken = null;

                var level = debug ? LogLevel.Debug : LogLevel.Trace;

                // The IsEnabled check skips the indented serialization when the chosen level is
                // not logged.
                if (Logger.IsEnabled(level))
                    Logger.Log(level, "'{EventType}' event successfully sent for '{Appliance}@{User}' with content:{NewLine}{Content}",
                               $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver, Environment.NewLine, JsonConvert.SerializeObject(toSend, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
                               {
                                   NullValueHandling = NullValueHandling.Ignore
                               }));

                if (withRequestScope != null)
                    withRequestScope.AuthorizationToken = null;

                return LogAndResult(statusCode, toSend);
            }

            // The token is cleared here as well, before the failure log serializes toSend.
            if (toSendEndpoint?.Scope != null)
                toSendEndpoint.Scope.AuthorizationToken = null;

            Logger.LogError("'{EventType}' unable to send event for '{Appliance}@{User}.{ConnectedAccount}' ==> Communication with alexa event gateway failed.{NewLine}Model: {Model}",
                            $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver, alexaEvent.ConnectedAccountId ?? 0, Environment.NewLine, JsonConvert.SerializeObject(toSend, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            }));

            if (withRequestScope != null)
                withRequestScope.AuthorizationToken = null;

            // A rejection keeps the raw response and numeric status code, and sets setEventPayload
            // so that an exposed log also carries the sent envelope.
            return LogAndResult(statusCode, toSend, null, apiResponse, statusCodeInt, true);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "'{EventType}' unable to send event for '{Appliance}@{User}.{ConnectedAccount}' ==> An unexpected exception occurred",
                            $"{alexaEvent.EventType}", alexaEvent.ApplianceId, alexaEvent.Receiver, alexaEvent.ConnectedAccountId ?? 0);

            // The exception message replaces the default receiver text in the status details.
            return LogAndResult(AlexaEventGatewayStatus.InternalError, toSend, "Error: " + exception.Message);
        }

        // Local helper that captures alexaEvent, exposeLogsSourceId and exposeDevicesSource. The
        // details default to "Receiver: " plus the receiver. A log is attached only when a source
        // id is given, with the appliance ids from exposeDevicesSource or an empty list. The
        // envelope is placed in that log only when setEventPayload is true, and on the result
        // whenever it is non-null.
        AlexaEventGatewayResult LogAndResult(AlexaEventGatewayStatus withFinalStatus, object setSentEvent = null, string statusDetails = null, string eventResponse = null, int responseStatusCode = 0, bool setEventPayload = false)
        {
            var result = AlexaEventGatewayResult.WithStatus(withFinalStatus)
                                                .WithStatusDetails(statusDetails ?? $"Receiver: {alexaEvent.Receiver}")
                                                .WithExposedLog(exposeLogsSourceId.HasValue
                                                                    ? EventGatewayLog.Create(exposeLogsSourceId, alexaEvent.Receiver,
                                                                                             alexaEvent.ConnectedAccountId ?? 0,
                                                                                             alexaEvent.EventType, withFinalStatus, exposeDevicesSource?.Select(ed => ed.ApplianceId).ToList() ?? new(),
                                                                                             eventResponse, responseStatusCode, setEventPayload
                                                                                                 ? setSentEvent
                                                                                                 : null)
                                                                    : null);

            if (setSentEvent != null)
                result = result.SetSentEvent(setSentEvent);

            return result;
        }
    }

    /// <summary>
    /// Passes the receiver straight to the token manager, so the ids come from the token cache,
    /// with null ids reported as 0.
    /// </summary>
    public IEnumerable<int> ConnectedAccountIdsOfEventReceiver(string receiver) => EventgatewayAccessTokenManager.ConnectedAccountIds(receiver);
}
