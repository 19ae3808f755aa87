namespace GaldaRel.NetConfig;

/// <summary>
/// How the gateway runs: as router of VPN clients or self-hosted for one CCU.
/// </summary>
public enum RouterMode
{
    /// <summary>
    /// Undefined is 0, so a router mode left unset reads as Undefined.
    /// </summary>
    Undefined,
    RealRouter,
    SelfHosted
}
