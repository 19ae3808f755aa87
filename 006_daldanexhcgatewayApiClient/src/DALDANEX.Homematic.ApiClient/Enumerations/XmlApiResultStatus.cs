namespace DALDANEX.Homematic.ApiClient.Enumerations;

/// <summary>
/// The result status of a request to the XML-API add-on of a CCU.
/// </summary>
public enum XmlApiResultStatus
{
    /// <summary>
    /// The request was successful.
    /// </summary>
    Ok,

    /// <summary>
    /// The given session id (sid) is missing or has an illegal format.
    /// </summary>
    SidIllegalFormat,

    /// <summary>
    /// The installed XML-API is too old for the request.
    /// </summary>
    XmlApiVersionTooOld,

    /// <summary>
    /// The CCU could not be reached (network failure or timeout).
    /// </summary>
    RemoteNotFound,

    /// <summary>
    /// The CCU answered, but the XML-API add-on is not installed (HTTP 404).
    /// </summary>
    XmlApiNotInstalled,

    /// <summary>
    /// The CCU refused the credentials or the session id.
    /// </summary>
    NotAuthenticated,

    /// <summary>
    /// The CCU answered with an error status or with a text that is not the expected XML.
    /// </summary>
    InvalidResponse
}
