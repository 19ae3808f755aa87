namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// The outcome of sending an event to the Alexa Event Gateway.
/// </summary>
public enum AlexaEventGatewayStatus
{
    /// <summary>
    /// The event gateway accepted the event (HTTP 202). Success, Successful and NoError are the names 001 tests for it.
    /// </summary>
    Accepted,
    Success = Accepted,
    Successful = Accepted,
    NoError = Accepted,
    NotSent,
    Queued,
    NoEndpoints,
    SizeExceeded,
    Error,
    InvalidApplianceId,
    InvalidReceiver,
    MissingContext,
    MissingCorrelation,
    InvalidPayload,
    ReceiverMissingToken,
    ReceiverTokenEmpty,
    ReceiverTokenExpired,
    InternalError,
    InvalidEventMessage,
    Unauthorized,
    Forbidden,
    FloodingDetected,
    RequestFailure,
    RuntimeException,
    RecoverableRuntimeException,
    RuntimeConfigurationException,
    TransientRuntimeDatabaseException,
    PersistencyRuntimeDatabaseConstraintViolationException,
    UnhandledEventType,
    IllegalArgument,
    ResultTooLargeException,
    TypeNameTooLongException,
    TypeNameMissingException,
    RemoteUrlMissingException,
    RemoteUrlInvalidException,
    EventIdMissingException,
    EventCreationInstantInvalidFutureDriftException
}
