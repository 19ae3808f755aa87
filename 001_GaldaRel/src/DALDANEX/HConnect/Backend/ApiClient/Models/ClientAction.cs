namespace DALDANEX.HConnect.Backend.ApiClient.Models;

/// <summary>
/// An action on a VPN client.
/// </summary>
public enum ClientAction
{
    /// <summary>
    /// Underlying values follow declaration order from zero, so reordering changes them.
    /// </summary>
    Initialize,
    Remove
}
