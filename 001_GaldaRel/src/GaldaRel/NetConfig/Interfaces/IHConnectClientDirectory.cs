namespace GaldaRel.NetConfig.Interfaces;

using System.Collections.Concurrent;
using System.Threading.Tasks;
using GaldaRel.Homematic.Api;
using GaldaRel.Models;
using Microsoft.Extensions.Configuration;

/// <summary>
/// The directory of the clients: their configurations and gateways.
/// </summary>
public interface IHConnectClientDirectory
{
    /// <summary>
    /// Gets the gateways of the clients by user name.
    /// </summary>
    ConcurrentDictionary<string, ICcuGateway> ClientGateways { get; }

    /// <summary>
    /// Gets the full path of the directory of the clients' files (<c>ConnectedClients</c>).
    /// </summary>
    string ClientDirectory { get; }

    /// <summary>
    /// Gets the router.
    /// </summary>
    IHConnectRouter Router { get; }

    /// <summary>
    /// Adds the gateway of a client; unless at self-hosted startup, its RPC event interfaces are initialized on the CCU first.
    /// </summary>
    /// <returns>True if the gateway was added.</returns>
    Task<bool> AddGateway(string username, ICcuGateway gateway, bool selfhostedStartup = false);

    /// <summary>
    /// Creates a gateway configured with a client configuration.
    /// </summary>
    ICcuGateway CreateGateway(HConnectClientConfiguration configuration);

    /// <summary>
    /// Gets the client configuration of a user from the backend and writes it to the user's directory.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    /// <param name="homematicHostname">The (virtual) address of the user's CCU.</param>
    /// <returns>The configuration, or null on failure.</returns>
    Task<HConnectClientConfiguration> CreateConfigurationFromBackend(string username, string homematicHostname);

    /// <summary>
    /// Replaces the configuration and gateway of a client after its configuration changed.
    /// </summary>
    Task InitializeGatewayWithConfigurationAsync(ConfigurationChanges changes);

    /// <summary>
    /// Removes the directory of a client.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <param name="cleanup">True to delete only the settings file of the client.</param>
    bool RemoveClientDirectory(string username, bool cleanup);

    /// <summary>
    /// Gets the configuration of a client.
    /// </summary>
    bool TryGetConfiguration(string username, out HConnectClientConfiguration configuration);

    /// <summary>
    /// Removes the configuration of a client.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <param name="delete">True to remove it without detaching its settings file watcher (self-hosted).</param>
    bool RemoveConfiguration(string username, bool delete);

    /// <summary>
    /// Removes the gateway of a client and its RPC event interfaces.
    /// </summary>
    Task<bool> RemoveGateway(string username);

    /// <summary>
    /// Adds or replaces the configuration of a client.
    /// </summary>
    void AddConfiguration(string username, HConnectClientConfiguration configuration);

    /// <summary>
    /// Sets up the configuration and gateway of the one client of a self-hosted gateway from the program's configuration.
    /// </summary>
    Task<bool> SingleConfigurationSetup(IConfigurationRoot configurationRoot, string username, string configurationFilename);

    /// <summary>
    /// Gets the gateway of a client.
    /// </summary>
    bool TryGetGateway(string username, out ICcuGateway gateway);
}
