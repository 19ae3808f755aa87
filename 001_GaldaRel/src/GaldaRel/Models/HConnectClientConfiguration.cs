namespace GaldaRel.Models;

/// <summary>
/// The configuration of a client (a CCU and its user) of the gateway.
/// </summary>
public class HConnectClientConfiguration
{
    // TODO(area D): members and implementation (see the callers)
}
