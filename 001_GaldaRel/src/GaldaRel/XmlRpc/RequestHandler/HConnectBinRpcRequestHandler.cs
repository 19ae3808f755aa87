/*
 * Handles incoming BIN-RPC requests. Apart from the device-listing and method-listing calls, each
 * request is wrapped with its UTC arrival time and put on the event queue. Every request is then
 * answered by the base handler. Dependencies come from the service provider at construction.
 */
using System;
using System.Threading.Tasks;

using DalSoft.Hosting.BackgroundQueue;

using GaldaRel.Controllers;
using GaldaRel.HostedService.Interfaces;

using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.XmlRpc.RequestHandler
{
    /// <remarks>Used for "non-signalisation" exchange.</remarks>
    public class HConnectBinRpcRequestHandler : BinRpcDefaultRequestHandler
    {
        private IServiceProvider ServiceProvider { get; }
        /// <summary>
        /// Resolved on first access through the Lazy, not at construction.
        /// </summary>
        private BackgroundQueue BackgroundQueue => BackgroundQueueInitializer.Value;
        private IXmlRpcEventQueue EventQueue { get; }
        private Lazy<BackgroundQueue> BackgroundQueueInitializer { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HConnectBinRpcRequestHandler"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <exception cref="ArgumentNullException">serviceProvider</exception>
        public HConnectBinRpcRequestHandler(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            BackgroundQueueInitializer = new Lazy<BackgroundQueue>(() => ServiceProvider.GetRequiredService<BackgroundQueue>());
            // Resolved eagerly, so a missing registration makes GetRequiredService throw while the
            // handler is being built.
            EventQueue = ServiceProvider.GetRequiredService<IXmlRpcEventQueue>();
        }

        protected override async Task<BinRpcResponse> HandleRequestAsync(BinRpcRequest request)
        {
            switch (request.Method)
            {
                // These methods get only the base handler's reply and are never queued.
                case "newDevices":
                case "listDevices":
                case "system.listMethods":
                    break;

                // system.multicall and every method not named above fall through to queuing.
                case "system.multicall":
                default:
                    var enqueuedRequest = new EnqueuedRpcEventDocument
                    {
                        Request = request,
                        R1_ReceivedAt = DateTime.UtcNow
                    };

                    // Enqueuing is awaited before the base handler runs, so the reply is produced
                    // only after the event is queued.
                    await EventQueue.EnqueueAsync(enqueuedRequest);
                    break;
            }

            var result = await base.HandleRequestAsync(request);
            return result;
        }
    }
}
