using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Extensions;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Extensions;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Homematic.Api;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.RequestHandler;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// The program's services in-process: the registrations of Program.cs (API clients, TrustedCCU, RPC client, auto-registration)
/// on the program's appsettings.json, and one self-hosted CCU gateway set up as Program.cs does it (SingleConfigurationSetup,
/// then AddGateway, which registers the RPC callbacks at the CCU stand-in under its own user, then the device discovery the
/// program queues). Use it inside the System collection (the stand-ins run there); the gateway's settings file and file
/// cache go to a temporary folder.
/// </summary>
public sealed class GatewayServicesFixture : IAsyncLifetime
{
    public const string Username = "core-tests@galdarel.local";

    private readonly string _folder = Directory.CreateTempSubdirectory("galdarel-core-").FullName;

    public ServiceProvider Services { get; private set; } = null!;

    public ICcuGateway Gateway { get; private set; } = null!;

    /// <summary>
    /// The result of the gateway's device discovery
    /// </summary>
    public DeviceConfigStreams Discovery { get; private set; } = null!;

    /// <summary>
    /// The program's settings with <paramref name="settings"/> on top; Network:RpcPorts are free ports nobody listens on.
    /// </summary>
    public static IConfigurationRoot Configuration(Dictionary<string, string?>? settings = null)
        => new ConfigurationBuilder()
           .AddConfiguration(GaldaRelHostFixture.Settings)
           .AddInMemoryCollection(new Dictionary<string, string?>
           {
               ["Network:RpcPorts:0"] = "1",
               ["Network:RpcPorts:1"] = "2",
               ["Configuration:Username"] = Username
           })
           .AddInMemoryCollection(settings ?? new())
           .Build();

    /// <summary>
    /// The services of Program.cs that the gateway, the router and the Alexa events use, on <paramref name="configuration"/> (no web host, no hosted services).
    /// </summary>
    public static ServiceProvider BuildServices(IConfigurationRoot configuration)
    {
        var services = new ServiceCollection()
                       .AddLogging()
                       .AddSingleton<IConfiguration>(configuration);
        services.UseApiClient<IBackendApiClient>().AddAlexaEventGatewayApiClient()
                .AddHomematicApiClient()
                .AddTrustedCcuHttpClient()
                .AddHttpContextAccessor()
                .AddSingleton<HConnectBinRpcRequestHandler>()
                .AddTransient<RpcClient>()
                .AddTransient<XmlRpcMethodCall>()
                .AddSingleton(sp =>
                {
                    var routerConfiguration = new RouterConfiguration(sp);
                    configuration.GetSection("Router").Bind(routerConfiguration);
                    return routerConfiguration;
                })
                .UseAutoRegistration();
        // Program.cs reads the bindings (this resolves the addresses the RPC callbacks name)
        _ = GatewayNetworkConfiguration.FromConfigurationSection(services, configuration, "Network", Serilog.Log.Logger).Bindings;
        return services.BuildServiceProvider();
    }

    public async Task InitializeAsync()
    {
        var configuration = Configuration();
        Services = BuildServices(configuration);
        var directory = Services.GetRequiredService<IHConnectClientDirectory>();
        Assert.True(await directory.SingleConfigurationSetup(configuration, Username, Path.Combine(_folder, "appsettings.json")));
        Assert.True(directory.TryGetGateway(Username, out var gateway));
        Assert.True(await directory.AddGateway(Username, gateway));
        Gateway = gateway;
        Discovery = await gateway.DiscoverDevices(gateway.CreateClientLogger(LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery), false);
    }

    public async Task DisposeAsync()
    {
        await Services.GetRequiredService<IHConnectClientDirectory>().RemoveGateway(Username);
        await Services.DisposeAsync();
        Directory.Delete(_folder, true);
    }
}
