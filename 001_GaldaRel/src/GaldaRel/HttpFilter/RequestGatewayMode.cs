namespace GaldaRel.HttpFilter;

/// <summary>
/// Whether a request needs the gateway of its user.
/// </summary>
public enum RequestGatewayMode
{
    /// <summary>
    /// The gateway of the user is resolved before the action runs; without it the request fails.
    /// </summary>
    Required,

    /// <summary>
    /// The action does not use a gateway.
    /// </summary>
    NotNeeded,

    /// <summary>
    /// The gateway is resolved when the action first uses it.
    /// </summary>
    OnDemand,

    /// <summary>
    /// The gateway is evaluated later, by the action itself.
    /// </summary>
    NotEvaluated
}
