namespace DALDANEX.HConnect.Backend.ApiClient.Models;

/// <summary>
/// An action on a VPN client.
/// </summary>
public enum ClientAction
{
    // TODO(area F): members and values beyond those the callers use
    Initialize,
    Remove
}
