namespace GaldaRel.NetConfig;

using GaldaRel.Homematic.Api;
using GaldaRel.Models;

/// <summary>
/// The changes of a client configuration.
/// </summary>
public class ConfigurationChanges
{
    /// <summary>
    /// Gets or sets the user of the configuration replaced.
    /// </summary>
    public string OldUsername { get; set; }

    /// <summary>
    /// Gets or sets the user of the new configuration.
    /// </summary>
    public string NewUsername { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the client is the one of a self-hosted gateway.
    /// </summary>
    public bool Selfhosted { get; set; }

    /// <summary>
    /// Gets or sets the new configuration.
    /// </summary>
    public HConnectClientConfiguration NewConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the gateway configured with the new configuration.
    /// </summary>
    public ICcuGateway Gateway { get; set; }
}
