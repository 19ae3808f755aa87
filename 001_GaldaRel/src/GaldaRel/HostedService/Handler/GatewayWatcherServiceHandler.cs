/*
 * Pings Homematic gateways that have gone ten minutes without a ping and reports each one's
 * reachability to the router. Each HandleCCUPing call is one pass: it picks up to 30 eligible
 * gateways from the client directory and waits 15 seconds if there are none. Otherwise it runs
 * client log cleanup once every 15 minutes, pings the selected gateways concurrently, waits for
 * all of them and pauses 2 seconds. Gateways whose configuration reports too many discovery
 * failures are never picked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALDANEX.DependencyInjection.Attributes;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Homematic.Api;
using GaldaRel.Models;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
// ReSharper disable ArgumentsStyleNamedExpression

namespace GaldaRel.HostedService.Handler;

/// <summary>
/// Scoped registration: LastCleanup lives on the instance, so the 15-minute cleanup interval counts
/// from this instance's construction and only across calls on the same instance.
/// </summary>
[AutoRegisterScoped(typeof(IGatewayWatcherServiceHandler))]
public class GatewayWatcherServiceHandler : IGatewayWatcherServiceHandler
{
    private int MaxParallelCcuPings { get; } = 30;
    private DateTime LastCleanup { get; set; } = DateTime.Now;

    public GatewayWatcherServiceHandler(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
        RouterInitializer = new Lazy<IHConnectRouter>(() => ServiceProvider.GetRequiredService<IHConnectRouter>());
        ClientDirectoryInitializer = new Lazy<IHConnectClientDirectory>(() => ServiceProvider.GetRequiredService<IHConnectClientDirectory>());
        ClientLogInitializer = new Lazy<IGaldaRelClientLog>(() => ServiceProvider.GetRequiredService<IGaldaRelClientLog>());
    }

    private IServiceProvider ServiceProvider { get; }
    private ILogger Logger => LoggerInitializer.Value;
    private IHConnectRouter Router => RouterInitializer.Value;
    private IHConnectClientDirectory ClientDirectory => ClientDirectoryInitializer.Value;
    private IGaldaRelClientLog ClientLog => ClientLogInitializer.Value;

    private Lazy<ILogger> LoggerInitializer { get; }
    private Lazy<IHConnectRouter> RouterInitializer { get; }
    private Lazy<IHConnectClientDirectory> ClientDirectoryInitializer { get; }
    private Lazy<IGaldaRelClientLog> ClientLogInitializer { get; }

    /// <summary>
    /// The status defaults to Disconnected. It becomes Connected, with LastSeen updated, only when
    /// Ping returns true, and the router is notified in both cases.
    /// </summary>
    private async Task GatewayPingTask(ICcuGateway gateway, string username)
    {
        Logger.LogTrace("GatewayPingTask for {Username} startet ==> {ClientConfigurationHomematicXmlApiUrl}",
            username,
            gateway.ClientConfiguration.HomematicXmlApiUrl);

        var hconnectStatus = DALDANEX.HConnect.Backend.ApiClient.Enumerations.HomematicStatusEnum.Disconnected;
        var result = await gateway.Ping();

        if (result)
        {
            gateway.LastSeen = DateTime.Now;
            hconnectStatus = DALDANEX.HConnect.Backend.ApiClient.Enumerations.HomematicStatusEnum.Connected;
            Logger.LogTrace("{Username}:{ClientConfigurationHomematicXmlApiUrl}: Finished GatewayPing successfully ==> {HomematicStatus}", username,
                gateway.ClientConfiguration.HomematicXmlApiUrl, hconnectStatus);
        }
        else
        {
            Logger.LogTrace("{Username}:{ClientConfigurationHomematicXmlApiUrl}: Finished GatewayPing unsuccessfully ==> {HomematicStatus}", username,
                gateway.ClientConfiguration.HomematicXmlApiUrl, hconnectStatus);
        }

        Router.NotifyHomematicState(username, hconnectStatus);
    }

    public async Task HandleCCUPing(CancellationToken cancellationToken)
    {
        try
        {
            // A gateway last pinged at 10:00 becomes eligible after 10:10. Take caps each pass at
            // 30, and ToList fixes the selection before LastPing is changed below.
            var cgToBePinged = ClientDirectory.ClientGateways.Where(cg => cg.Value.LastPing.AddMinutes(10) < DateTime.Now && !cg.Value.ClientConfiguration.TooManyDiscoveryFailues).Take(MaxParallelCcuPings).ToList();

            if (cgToBePinged.Any() == false)
            {
                await Task.Delay(15000, cancellationToken);
                return;
            }

            // Cleanup is checked only on passes that have gateways to ping.
            if (LastCleanup.AddMinutes(15d) <= DateTime.Now)
            {
                ClientLog.Cleanup();
                LastCleanup = DateTime.Now;
            }
            
            var tasks = new List<Task>();
            foreach (var (username, value) in cgToBePinged)
            {
                // LastPing is set before the ping, so a gateway whose ping fails is also not
                // picked again for ten minutes.
                value.LastPing = DateTime.Now;
                var task = GatewayPingTask(value, username);
                tasks.Add(task);
            }

            // An exception from any ping surfaces here and reaches the general catch below.
            await Task.WhenAll(tasks);
            await Task.Delay(2000, cancellationToken);

        }
        catch (TaskCanceledException)
        {
            // OK
        }
        catch (Exception e)
        {
            // Unexpected errors are logged and followed by a 2-second pause before the pass ends.
            Logger.LogError(e, "Unhandled exception occurred in GatewayWatcherServiceHandler.HandleCCUPing()");
            await Task.Delay(2000, cancellationToken);
        }
    }
}
