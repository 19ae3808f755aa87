/*
 * Forwards queued Homematic states to the backend in batches. Each HandleHomematicStates call is
 * one pass: it waits 1 second if the backend client's authorization is not yet initialized.
 * Otherwise it dequeues a batch, waits 250 milliseconds if the batch is empty, and submits a
 * non-empty batch in a single call. Cancellation is swallowed, and any other exception is logged
 * and followed by a 2-second pause.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALDANEX.DependencyInjection.Attributes;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
// ReSharper disable ArgumentsStyleNamedExpression

namespace GaldaRel.HostedService.Handler;

[AutoRegisterScoped(typeof(IHomematicStateServiceHandler))]
public class HomematicStateServiceHandler : IHomematicStateServiceHandler
{
    public HomematicStateServiceHandler(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
        StateQueueInitializer = new Lazy<IHomematicStateQueue>(() => ServiceProvider.GetRequiredService<IHomematicStateQueue>());
    }

    private IServiceProvider ServiceProvider { get; }
    private ILogger Logger => LoggerInitializer.Value;
    private IHomematicStateQueue HomematicStateQueue => StateQueueInitializer.Value;

    private Lazy<ILogger> LoggerInitializer { get; }
    private Lazy<IHomematicStateQueue> StateQueueInitializer { get; }

    public async Task HandleHomematicStates(CancellationToken cancellationToken)
    {
        try
        {
            // The API client is fetched from the provider on every pass rather than cached.
            var backendApiClient = ServiceProvider.ApiClient<IBackendApiClient>();
            if (!backendApiClient.AuthorizationInitialized())
            {
                await Task.Delay(1000, cancellationToken);
                return;
            }

            // ToList materializes the dequeued states once, so Any, ToArray and Count all read the
            // same batch instead of enumerating the dequeue result again.
            var homematicStates = HomematicStateQueue.Dequeue(breakAfterMilliseconds: 30).ToList();

            if (!homematicStates.Any())
            {
                await Task.Delay(250, cancellationToken);
                return;
            }

            await backendApiClient.SubmitHomematicStatesAsync(homematicStates.ToArray());
            Logger.LogTrace("Successfully sent {HomematicStatesCount} Homematic states to backend", homematicStates.Count);
        }
        catch (TaskCanceledException)
        {
            // OK
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Unhandled exception occurred in HomematicStateServiceHandler.HandleHomematicStates()");
            await Task.Delay(2000, cancellationToken);
        }
    }
}
