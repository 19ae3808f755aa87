namespace GaldaRel.HttpFilter;

/// <summary>
/// Whether a request needs the gateway of its user.
/// </summary>
public enum RequestGatewayMode
{
    // TODO(area G): members and values beyond those the callers use
    Required,
    NotNeeded,
    OnDemand,
    NotEvaluated
}
