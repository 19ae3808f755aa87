/*
 * Runs the device discovery handler as a background service, passing the service's cancellation
 * token to HandleDeviceDiscoveries.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.DependencyInjection.Base;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Hosted service to perform xml rpc requests to the CCU. 
    /// <para/>
    /// Requests configuration and channel listing data.
    /// </summary>
    internal class DeviceDiscoveryProcessor : BaseDiBackgroundServiceLoggable
    {
        protected override string BackgroundServiceName { get; } = "DeviceDiscoveryProcessor";
        private IDeviceDiscoveryServiceHandler Handler => HandlerInitializer.Value;

        /// <summary>
        /// Wraps resolution in Lazy so the handler is fetched from the provider on first use in
        /// ServiceImplementation, not while the service is constructed; Lazy's default mode also
        /// keeps concurrent first accesses to a single resolve.
        /// </summary>
        private Lazy<IDeviceDiscoveryServiceHandler> HandlerInitializer { get; }

        protected override async Task ServiceImplementation(CancellationToken ctk)
        {
            await Handler.HandleDeviceDiscoveries(ctk);
        }

        public DeviceDiscoveryProcessor(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            HandlerInitializer = new Lazy<IDeviceDiscoveryServiceHandler>(() => ServiceProvider.GetRequiredService<IDeviceDiscoveryServiceHandler>());
        }
    }
}
