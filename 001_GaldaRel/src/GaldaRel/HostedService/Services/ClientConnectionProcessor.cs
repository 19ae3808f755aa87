using System;
using System.Threading.Tasks;
using System.Threading;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.DependencyInjection.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Hosted service to perform client connection/disconnection requests to the CCU. 
    /// <para/>
    /// Indicates whether devices will be connected, disconnected or should be reinitialized
    /// </summary>
    internal class ClientConnectionProcessor : BaseDiBackgroundServiceLoggable
    {
        /// <summary>
        /// Resolved once in the constructor, so a missing IClientConnectionServiceHandler
        /// registration fails when this service is built, not when it first runs.
        /// </summary>
        private IClientConnectionServiceHandler Handler { get; }
        
        protected override string BackgroundServiceName => "ClientConnectionProcessor";
        protected override async Task ServiceImplementation(CancellationToken ctk)
        {
            // These log lines bracket a single handler call; the stop message appears only after
            // HandleClientConnectionsAsync returns.
            Logger.LogDebug("ClientConnection Hosted Service has been started");
            await Handler.HandleClientConnectionsAsync(ctk);
            Logger.LogDebug("ClientConnection Hosted Service has been stopped");
        }

        public ClientConnectionProcessor(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            Handler = ServiceProvider.GetRequiredService<IClientConnectionServiceHandler>();
        }
    }
}
