namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

/// <summary>
/// The result status of an initialize gateway request.
/// </summary>
public enum InitializeGatewayStatus
{
    // TODO(area A): further values
    RequestUnauthorized
}
