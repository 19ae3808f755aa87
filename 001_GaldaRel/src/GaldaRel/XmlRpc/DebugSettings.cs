using Microsoft.Extensions.Configuration;

namespace GaldaRel.XmlRpc;

/// <summary>
/// Supplies the debug settings of the gateways, read from the section <c>DebugSettings</c> of the program's
/// appsettings.json and the environment variables (e.g. <c>DebugSettings__Users__0</c>).
/// </summary>
public static class DebugSettings
{
    private static readonly Lazy<IConfigurationSection> Section = new(() => new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("appsettings.json", optional: true)
        .AddEnvironmentVariables()
        .Build()
        .GetSection(nameof(DebugSettings)));

    /// <summary>
    /// Gets the debug settings of a gateway.
    /// </summary>
    public static GatewayDebugSettings ForGateway()
    {
        return Section.Value.Get<GatewayDebugSettings>() ?? new GatewayDebugSettings();
    }
}
