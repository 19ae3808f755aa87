namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

/// <summary>
/// The result status of an initialize gateway request.
/// </summary>
public enum InitializeGatewayStatus
{
    /// <summary>
    /// The gateway is initialized.
    /// </summary>
    Success,

    /// <summary>
    /// The gateway could not be initialized.
    /// </summary>
    Failure,

    /// <summary>
    /// The gateway api refused the request (HTTP 401/403).
    /// </summary>
    RequestUnauthorized
}
