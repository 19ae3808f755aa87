/*
 * Runs the XML-RPC message handler as a long-running background job, configured from the
 * XmlRpcMessageHandler section, and reports failures. Normal completion is logged as a warning,
 * and a TaskCanceledException ends quietly. Any other exception is logged and sent to the backend
 * as router information, and the application is terminated after 30 seconds.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.DependencyInjection.Base;

namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Hosted service to perform xml rpc requests to the CCU. 
    /// </summary>
    internal class XmlRpcMessageProcessor : BaseDiBackgroundServiceLoggable
    {
        protected override string BackgroundServiceName { get; } = "XmlRpcMessageProcessor";
        private IXmlRpcMessageHandler Handler { get; }

        /// <summary>
        /// Each access re-reads and rebinds the configuration section; a missing section or a null
        /// bind gives the defaults of 6 parallel tasks, 6000 items at once and stats off.
        /// </summary>
        private XmlRpcMessageHandlerConfiguration Configuration
        {
            get
            {
                var configuration = ServiceProvider.GetRequiredService<IConfiguration>().GetSection("XmlRpcMessageHandler");
                return configuration.Exists()
                    ? configuration.Get<XmlRpcMessageHandlerConfiguration>() ?? new XmlRpcMessageHandlerConfiguration()
                    : new XmlRpcMessageHandlerConfiguration();
            }
        }

        protected override async Task ServiceImplementation(CancellationToken ctk)
        {
            try
            {
                Logger.LogDebug("Starting to process xml rpc events");
                // The three settings are assigned before RunProcessAsync starts so the run uses
                // them.
                Handler.ProcessMaximumItemsAtOnce = Configuration.ProcessMaximumItemsAtOnce;
                Handler.ProcessItemsInParallel = Configuration.ProcessItemsInParallel;
                Handler.StatsEnabled = Configuration.EnableStats;
                // StartNew with an async lambda returns a task of a task; Unwrap makes the await
                // wait for the whole run, and LongRunning hints that the run gets a dedicated
                // thread.
                await Task.Factory.StartNew(async () =>
                {
                    await Handler.RunProcessAsync(ctk);
                }, ctk, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            
                Logger.LogWarning("XmlRpcMessageHandler has terminated. XmlRpc events are not processed anymore");
            }
            catch(TaskCanceledException){}
            catch (Exception ex)
            {
                Logger.LogError(ex, "XmlRpcMessageHandler throwed an exception. Terminating application in 30 seconds");
                await ServiceProvider.GetRequiredService<IHConnectBackend>().SendRouterInformationAsync("Gateway terminating: XmlRpcMessageProcessor", "Exception thrown", exception: ex);
                await TerminateApplication(TimeSpan.FromSeconds(30), ctk);
            }
        }

        public XmlRpcMessageProcessor(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            Handler = ServiceProvider.GetRequiredService<IXmlRpcMessageHandler>();
        }


    }
}
