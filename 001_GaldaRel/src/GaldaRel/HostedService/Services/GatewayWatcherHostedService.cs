/*
 * Watches the XML-RPC event interfaces of connected clients and queues a reinitialization for
 * clients whose interface seems lost. ExecuteAsync starts a timer and then loops over the
 * handler's CCU ping until stopped. The timer callback gathers unhealthy usernames from the client
 * directory and the RPC client instance manager and enqueues an Initialize action for each. All
 * services come from a scope created in the constructor and disposed with the service, and a
 * per-user timestamp keeps any user from being reinitialized more than once in 3 minutes.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Linq;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.HostedService.Models;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.Manager;
using DALDANEX.HConnect.Backend.ApiClient.Models;

namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Hosted service to perform keepalive on connected xml rpc client instances. 
    /// </summary>
    internal class GatewayWatcherHostedService : BackgroundService
    {
        private IServiceProvider ServiceProvider { get; }
        private IServiceScope ServiceScope { get; }
        private Timer? RpcTimer { get; set;}

        /// <summary>
        /// Time of the last queued reinitialization per username, compared ignoring case so
        /// differently cased names share one entry.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> LastInit { get; } = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        private bool NotInitializedDuringLast3Minutes(string username)
        {
            if (!LastInit.TryGetValue(username, out var last))
                return true;
            
            // Example: a last init at 10:00 blocks until 10:03; at 10:03 exactly it is allowed
            // again.
            return last.AddMinutes(3) <= DateTime.UtcNow;
        }

        private IRpcClientInstanceManager RpcClientInstanceManager { get; }
        private Lazy<ILogger> LoggerInitializer { get; }
        private ILogger Logger => LoggerInitializer.Value;
        private IClientActionQueue ClientActionQueue { get;  } 
        private IClientActionServiceHandler ClientActionServiceHandler { get; }
        private Lazy<IGatewayWatcherServiceHandler> HandlerInitializer { get; }
        private IGatewayWatcherServiceHandler Handler => HandlerInitializer.Value;

        private IHConnectRouter? Router { get; set; }
        private Lazy<IHConnectClientDirectory> ClientDirectoryInitializer { get; }
        private IHConnectClientDirectory ClientDirectory => ClientDirectoryInitializer.Value;
        
        public GatewayWatcherHostedService(IServiceProvider serviceProvider)
        {
            // Services are resolved from a scope of their own, which lives as long as this service
            // and is disposed in Dispose.
            ServiceScope = serviceProvider.CreateScope();
            ServiceProvider = ServiceScope.ServiceProvider;
            LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
            HandlerInitializer = new Lazy<IGatewayWatcherServiceHandler>(() => ServiceProvider.GetRequiredService<IGatewayWatcherServiceHandler>());
            ClientDirectoryInitializer = new Lazy<IHConnectClientDirectory>(() => ServiceProvider.GetRequiredService<IHConnectClientDirectory>());

            RpcClientInstanceManager = ServiceProvider.GetRequiredService<IRpcClientInstanceManager>();
            ClientActionQueue = ServiceProvider.GetRequiredService<IClientActionQueue>();
            ClientActionServiceHandler = ServiceProvider.GetRequiredService<IClientActionServiceHandler>();
        }

        private void RpcTimerCallback(object? state)
        {
            // The router is resolved on the first tick and reused; in self-hosted mode the
            // callback does nothing.
            Router ??= ServiceProvider.GetRequiredService<IHConnectRouter>();
            if (Router.Mode == RouterMode.SelfHosted)
                return;
            
            var clients = ClientDirectory.ClientGateways.Keys.ToList();
            var observableClients = RpcClientInstanceManager.ObservableClients().ToList();
            var observabaleClientUsernames = observableClients.Select(oc => oc.Username).ToList();

            // Usernames in the directory with no observable RPC client at all count as lost.
            var clientsWithoutObservableState = clients.Except(observabaleClientUsernames).ToList();

            // Also counted are usernames whose every instance reports it cannot be observed.
            var allFailedToObserveStates = observableClients
                .GroupBy(oc => oc.Username)
                .Where(og => og.Select(ogi => ogi.CanBeObserved).All(v => !v))
                .Select(x => x.Key)
                .ToList();

            clientsWithoutObservableState.AddRange(allFailedToObserveStates);

            // Among observable clients not over their initialize limits, a username counts as not
            // alive when none of its instances passes CheckAlive; each check blocks the timer
            // thread until it finishes.
            var notAliveClients = observableClients
                .Where(c => !ClientActionServiceHandler.HasInitializeLimitsExceeded(c.Username))
                .Select(c => new { Username = c.Username, Alive = c.CheckAlive().GetAwaiter().GetResult() })
                .GroupBy(cr => cr.Username)
                .Where(cs => !cs.Any(i => i.Alive))
                .Select(na => na.Key)
                .ToList();

            notAliveClients.AddRange(clientsWithoutObservableState);

            // Distinct drops repeats from the combined lists; each remaining user must pass the
            // 3-minute guard, still have a gateway in the directory and be under its initialize
            // limits before being queued.
            foreach (var username in notAliveClients.Distinct())
            {
                if (!NotInitializedDuringLast3Minutes(username))
                    continue;

                if (!ClientDirectory.TryGetGateway(username, out var gateway))
                    continue;
                
                if (ClientActionServiceHandler.HasInitializeLimitsExceeded(username))
                    continue;

                var address = gateway.ClientConfiguration.VirtualAddress;
                Logger.LogWarning("[{Username}] Detected loss of rpc event interface at address '{Address}'. Enqueued reinitialization of client", username, address);
                ClientActionQueue.Enqueue(ClientAction.Initialize, new VpnClient{ Username = username, VirtualAddress = address, State = DALDANEX.HConnect.Backend.ApiClient.Enumerations.VpnClientState.Connected });
                // Recording the time after enqueuing arms the 3-minute guard for this user.
                LastInit.AddOrUpdate(username, DateTime.UtcNow, (k, _) => DateTime.UtcNow);
            }
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken) {
            return Task.Run(async () =>
            {
                // The timer is created only once, first firing 3 minutes after start and then
                // every 45 seconds, independently of the ping loop below.
                RpcTimer ??= new Timer(RpcTimerCallback, state: null, TimeSpan.FromMinutes(3), TimeSpan.FromSeconds(45));
                
                Logger.LogInformation("GatewayWatcher Hosted Service has been started");
                while (!stoppingToken.IsCancellationRequested) {
                    await Handler.HandleCCUPing(stoppingToken);
                }
                
                Logger.LogDebug("GatewayWatcher Hosted Service has been stopped");
            }, stoppingToken);
        }

        public override void Dispose()
        {
            ServiceScope.Dispose();
            base.Dispose();
        }
    }
}
