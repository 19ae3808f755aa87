// Stand-ins for the outside hosts of the GaldaRel gateway: builds the one web application that runs all stand-ins,
// each on its own loopback endpoints from the settings. Used by Program.cs and, in-process, by the tests.
// To add a stand-in: write a class implementing IStandIn in its own file and add it to the list in Build.

using HostStandIns.Ccu;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace HostStandIns;

/// <summary>
/// Builds the web application of the stand-ins.
/// </summary>
public static class StandInHost
{
    /// <summary>
    /// The settings file beside the assembly.
    /// </summary>
    public const string SettingsFile = "standins.json";

    /// <summary>
    /// Builds the web application with a Kestrel listener for every endpoint of every stand-in.
    /// </summary>
    /// <param name="args">Command line arguments (settings as --StandIns:Ccu:RegaPort=8182).</param>
    /// <param name="settings">Settings that override the settings file, or null.</param>
    public static WebApplication Build(string[] args, IDictionary<string, string?>? settings = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });

        // Only the stand-ins' own settings: the tests run beside the gateway's appsettings.json.
        builder.Configuration.Sources.Clear();
        builder.Configuration
               .AddJsonFile(Path.Combine(AppContext.BaseDirectory, SettingsFile), optional: false)
               .AddEnvironmentVariables("STANDINS_")
               .AddCommandLine(args)
               .AddInMemoryCollection(settings ?? new Dictionary<string, string?>());

        builder.Services.AddHttpClient();
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<MatcherPolicy, LocalEndpointRouting.MatcherPolicy>());

        var ccu = new CcuStandIn(builder.Configuration.GetSection("StandIns:Ccu"));
        builder.Services.AddSingleton(ccu);

        IStandIn[] standIns =
        [
            ccu,
            new AlexaEventGateway.AlexaEventGatewayStandIn(builder.Configuration.GetSection("StandIns:AlexaEventGateway")),
            new Backend.BackendStandIn(builder.Configuration.GetSection("StandIns:Backend")),
            new OpenVpnAdmin.OpenVpnAdminStandIn(builder.Configuration.GetSection("StandIns:OpenVpnAdmin")),
            new Pushover.PushoverStandIn(builder.Configuration.GetSection("StandIns:Pushover")),
            new Ifttt.IftttStandIn(builder.Configuration.GetSection("StandIns:Ifttt")),
        ];

        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var endpoint in standIns.SelectMany(s => s.Endpoints))
            {
                kestrel.Listen(endpoint);
            }
        });

        var app = builder.Build();
        foreach (var standIn in standIns)
        {
            standIn.Map(app);
        }

        return app;
    }
}
