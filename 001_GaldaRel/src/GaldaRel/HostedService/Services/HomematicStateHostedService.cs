/*
 * Runs the Homematic state handler in a loop on a thread-pool task until the stopping token is
 * cancelled, calling HandleHomematicStates with that token each round.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GaldaRel.HostedService.Interfaces;

namespace GaldaRel.HostedService.Services
{

    /// <summary>
    /// Hosted service to perform communication to the HClientBackend regarding the homematic ccu's current status.
    /// </summary>

    internal class HomematicStateHostedService : BackgroundService
    {
        private IServiceProvider ServiceProvider { get; }
        private IServiceScope ServiceScope { get; }
        private Lazy<ILogger> LoggerInitializer { get; }
        private ILogger Logger => LoggerInitializer.Value;
        private Lazy<IHomematicStateServiceHandler> HandlerInitializer { get; }
        private IHomematicStateServiceHandler Handler => HandlerInitializer.Value;
        
        public HomematicStateHostedService(IServiceProvider serviceProvider)
        {
            // Resolves from a private scope so that services resolved here live as long as this
            // service; Dispose ends the scope.
            ServiceScope = serviceProvider.CreateScope();
            ServiceProvider = ServiceScope.ServiceProvider;
            // The logger and handler are created on first use inside ExecuteAsync rather than in
            // the constructor.
            LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
            HandlerInitializer = new Lazy<IHomematicStateServiceHandler>(() => ServiceProvider.GetRequiredService<IHomematicStateServiceHandler>());
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken) {
            return Task.Run(async () =>
            {
                Logger.LogInformation("HomematicState Hosted Service has been started");
                // The token is only tested between rounds, so a round in progress ends only when
                // HandleHomematicStates returns or throws.
                while (!stoppingToken.IsCancellationRequested) {
                    await Handler.HandleHomematicStates(stoppingToken);
                }
                
                Logger.LogDebug("HomematicState Hosted Service has been stopped");
            }, stoppingToken);
        }

        public override void Dispose()
        {
            // Disposing the scope releases everything resolved through it.
            ServiceScope.Dispose();
            base.Dispose();
        }
    }
}
