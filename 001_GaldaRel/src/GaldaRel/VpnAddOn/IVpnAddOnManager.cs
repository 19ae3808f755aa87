namespace GaldaRel.VpnAddOn;

using System.Threading.Tasks;
using DALDANEX.TarManager;

/// <summary>
/// Builds the VPN add-on package for a CCU.
/// </summary>
public interface IVpnAddOnManager
{
    /// <summary>
    /// Gets the version of the local OpenVPN client package (first line of its file VERSION).
    /// </summary>
    Task<string> GetVpnAddOnVersionAsync();

    /// <summary>
    /// Creates the tar.gz of the VPN add-on of a user.
    /// </summary>
    /// <param name="userGuid">The GUID of the user, substituted into the package.</param>
    /// <param name="cloudServer">The cloud server, substituted into the package.</param>
    /// <param name="clientConfig">The OpenVPN client configuration, added as client.conf.</param>
    /// <returns>The archive.</returns>
    Task<ITarManager> CreateVpnAddOnAsync(string userGuid, string cloudServer, string clientConfig);
}
