namespace GaldaRel.VpnAddOn;

/// <summary>
/// Builds the VPN add-on package for a CCU.
/// </summary>
public interface IVpnAddOnManager
{
    // TODO(area F): members (see the callers)
}
