namespace GaldaRel.NetConfig;

/// <summary>
/// How the gateway runs: as router of VPN clients or self-hosted for one CCU.
/// </summary>
public enum RouterMode
{
    // TODO(area F): members and values beyond those the callers use
    Undefined,
    RealRouter,
    SelfHosted
}
