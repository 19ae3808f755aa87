namespace GaldaRel.HostedService.Enums;

/// <summary>
/// A trigger to update the VPN client inventory.
/// </summary>
public enum ClientConnectionCommand
{
    // TODO(area F): members and values beyond those the callers use
    TriggerRegularClient,
    TriggerOpenVpnClient
}
