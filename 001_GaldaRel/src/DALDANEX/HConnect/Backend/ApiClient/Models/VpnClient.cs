namespace DALDANEX.HConnect.Backend.ApiClient.Models;

/// <summary>
/// A VPN client (a CCU connected to the router).
/// </summary>
public class VpnClient
{
    // TODO(area F): members and implementation (see the callers)
}
