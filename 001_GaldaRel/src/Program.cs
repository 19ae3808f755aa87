/*
 * Builds and runs the web host. It first registers logging, the certificate, controllers, JWT
 * bearer authentication, the API clients, a background queue, the RPC handlers, the router
 * configuration and the hosted services. It then reads the "Network" section for the listener
 * bindings and builds the app. After the build it resolves the router and the client directory and
 * sets the router up in one of two ways: as a real router, or as a self-hosted router for the
 * single CCU of the "Configuration" section. Each setup chain is joined with &&, so the first
 * failing step skips the rest and leaves started false. Stopping the router is tied to application
 * shutdown before RunAsync blocks.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Extensions;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Extensions;
using DALDANEX.SecureShell.Extensions;
using DALDANEX.WebHost.Classes;
using DalSoft.Hosting.BackgroundQueue.DependencyInjection;
using GaldaRel;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.HostedService.Services;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.RequestHandler;
using Serilog;

var builder = DaldanexWebHostBuilder.CreateBuilder(args)
    .AddSerilog()
    .UseCertificate(out _)
    .WithApplicationAliveService<ApplicationAliveParts>()
    .AddControllers()
    .AddJwtBearerAuthentication("TokenSecurity", useCookies: false);

// API clients and the libraries first: UseAutoRegistration scans the loaded assemblies only
builder.Services
    .UseApiClient<IBackendApiClient>()
    .UseApiClient<IOpenVpnAdminApiClient>()
    .AddAlexaEventGatewayApiClient()
    .AddHomematicApiClient()
    .AddTrustedCcuHttpClient()
    .UseSecureShellManager()
    .AddBackgroundQueue(e => Log.Error(e, "Background work item failed"), maxConcurrentCount: 10)
    .AddHttpContextAccessor()
    .AddSingleton<HConnectBinRpcRequestHandler>()
    .AddTransient<RpcClient>()
    .AddTransient<XmlRpcMethodCall>()
    .AddSingleton(sp =>
    {
        // The singleton factory runs once, on first resolve. It constructs the configuration with
        // the service provider and then overlays the values bound from the "Router" section.
        var routerConfiguration = new RouterConfiguration(sp);
        sp.GetRequiredService<IConfiguration>().GetSection("Router").Bind(routerConfiguration);
        return routerConfiguration;
    })
    .AddHostedService<ClientConnectionProcessor>()
    .AddHostedService<ClientStateChangeProcessor>()
    .AddHostedService<DeviceDiscoveryProcessor>()
    .AddHostedService<XmlRpcMessageProcessor>()
    .AddHostedService<GatewayWatcherHostedService>()
    .AddHostedService<HomematicStateHostedService>()
    .UseAutoRegistration();

// This must run before BuildApp, because its bindings decide which addresses the app listens on.
var network = GatewayNetworkConfiguration.FromConfigurationSection(builder.Services, builder.Configuration, "Network", Log.Logger);

var app = builder.BuildApp(bindings: network.Bindings).MapControllers();

// Router mode: the CCUs of the VPN clients; self-hosted: the one CCU of the section "Configuration"
var services = builder.GetApplicationServiceProvider();
// The cast throws InvalidCastException if the registered IConfiguration is not an
// IConfigurationRoot.
var configuration = (IConfigurationRoot)services.GetRequiredService<IConfiguration>();
var router = services.GetRequiredService<IHConnectRouter>();
var directory = services.GetRequiredService<IHConnectClientDirectory>();
var lifetime = services.GetRequiredService<IHostApplicationLifetime>();
// If the key is missing, this is null and is passed on unchanged to both webservice setups.
var backendUrl = configuration["ApiClients:BackendApiClient:BaseUrl"];
var version = typeof(HConnectRouter).Assembly.GetName().Version!.ToString();
var client = configuration.GetSection("Configuration");
bool started;
if (router.Mode == RouterMode.RealRouter)
{
    // Order matters: the webservice is set up only after SetupRouter succeeds, and Start runs only
    // after both succeed.
    started = router.SetupRouter(router.RouterConfiguration)
              && router.SetupWebserviceAsRouter(configuration["Router:AdminPassword"], backendUrl, version, configuration["Router:VirtualIpAddress"])
              && router.Start();
}
else
{
    // This call sits outside the started chain, so its outcome does not affect started.
    router.SetupSelfHostedRouter();
    // GatewayMode falls back to "SelfHosted" when unset. SingleConfigurationSetup is awaited last,
    // only after Start succeeded, and receives the appsettings.json path in the application base
    // directory.
    started = router.SetupWebserviceAsSelfHostedRouter(client["Username"], client["Password"], backendUrl, client["MasterUserScope"],
                  configuration["GatewayMode"] ?? "SelfHosted", client["HomematicHostname"], version, client["DockerHost"])
              && router.Start()
              && await directory.SingleConfigurationSetup(configuration, client["Username"], Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
}

// A failed setup is only logged; the app still runs.
if (!started)
{
    Log.Error("The router could not be set up and started ({Mode})", router.Mode);
}
else if (router.Mode != RouterMode.RealRouter)
{
    // the RPC event interfaces of the self-hosted CCU are initialized once the program's listeners run
    directory.TryGetGateway(client["Username"], out var gateway);
    // The gateway registered under the configured username gets the configured password as its
    // account secret before it connects.
    gateway.AccountSecret = client["Password"];
    // The connection is deferred to ApplicationStarted so the program's listeners are already up.
    // Task.Run keeps the callback from blocking startup, and the continuation logs only faults.
    lifetime.ApplicationStarted.Register(() => Task.Run(() => GatewayController.ConnectAsync(services, client["Username"], gateway))
        .ContinueWith(t => Log.Error(t.Exception, "The self-hosted CCU could not be connected"), TaskContinuationOptions.OnlyOnFaulted));
}

// This is registered in both modes, even when setup failed.
lifetime.ApplicationStopping.Register(router.Stop);
await app.RunAsync();
