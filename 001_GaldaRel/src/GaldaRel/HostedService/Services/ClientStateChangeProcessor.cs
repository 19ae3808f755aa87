using System;
using System.Threading.Tasks;
using System.Threading;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.DependencyInjection.Base;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Hosted service to perform client actions on the CCU. 
    /// <para/>
    /// Indicates whether devices will be initialized or deleted on the CCU.
    /// </summary>
    internal class ClientStateChangeProcessor : BaseDiBackgroundServiceLoggable
    {
        protected override string BackgroundServiceName => "ClientStateChangeProcessor";

        /// <summary>
        /// Resolved eagerly in the constructor; the same handler instance serves the service's
        /// whole lifetime.
        /// </summary>
        private IClientActionServiceHandler Handler { get; }

        protected override async Task ServiceImplementation(CancellationToken ctk)
        {
            // All work and any looping happen inside the handler; this method ends when its task
            // ends.
            await Handler.HandleClientActionsAsync(ctk);
        }

        public ClientStateChangeProcessor(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            Handler = ServiceProvider.GetRequiredService<IClientActionServiceHandler>();
        }
    }
}
