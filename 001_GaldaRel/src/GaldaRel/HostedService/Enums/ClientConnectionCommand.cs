namespace GaldaRel.HostedService.Enums;

/// <summary>
/// A trigger to update the VPN client inventory.
/// </summary>
public enum ClientConnectionCommand
{
    TriggerRegularClient,
    TriggerOpenVpnClient
}
