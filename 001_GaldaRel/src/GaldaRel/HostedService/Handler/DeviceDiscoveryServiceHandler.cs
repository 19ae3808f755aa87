/*
 * Runs device discoveries for accounts taken from a shared queue, with at most 30 running at a
 * time. HandleDeviceDiscoveries loops until it is cancelled. Each pass asks the queue for as many
 * requests as there are free slots, then starts one background task per request without waiting
 * for it. Each task marks its account in _startedDeviceDiscoveries and runs the gateway discovery.
 * A failed run is re-enqueued until the client configuration reports too many failures. The task
 * then tells the router the resulting Homematic status and clears the account, so its slot counts
 * as free again.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Models;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using GaldaRel.ConnectedDevices.Extensions;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// ReSharper disable once CheckNamespace

namespace GaldaRel.HostedService.Handler;

/// <summary>
/// Registered as a singleton, so _startedDeviceDiscoveries and the slot count it drives carry over
/// from one loop pass to the next for the whole service lifetime.
/// </summary>
[AutoRegisterSingleton(typeof(IDeviceDiscoveryServiceHandler))]
public class DeviceDiscoveryServiceHandler : BaseDiServiceLoggable, IDeviceDiscoveryServiceHandler
{
    /// <summary>
    /// Upper bound on concurrent discoveries; the free slots are this value minus the number of
    /// accounts currently in _startedDeviceDiscoveries.
    /// </summary>
    private int MaxParallelDeviceDiscoveries { get; } = 30;
    private IDeviceDiscoveryQueue DeviceDiscoveryQueue => DeviceDiscoveryQueueInitializer.Value;
    private IHConnectRouter Router => RouterInitializer.Value;
    private IHConnectClientDirectory ClientDirectory => ClientDirectoryInitializer.Value;
    private IGaldaRelClientLog ClientLog => ClientLogInitializer.Value;

    // Starts a dedicated task for each account     
    private ConcurrentDictionary<string, bool> _startedDeviceDiscoveries = new(StringComparer.OrdinalIgnoreCase);

    public DeviceDiscoveryServiceHandler(IServiceProvider serviceProvider) : base(serviceProvider)
    {
        // Dependencies are resolved from the provider on first access rather than in the
        // constructor, and each Lazy then hands back that same cached instance.
        RouterInitializer = new Lazy<IHConnectRouter>(() => ServiceProvider.GetRequiredService<IHConnectRouter>());
        ClientDirectoryInitializer = new Lazy<IHConnectClientDirectory>(() => ServiceProvider.GetRequiredService<IHConnectClientDirectory>());
        ClientLogInitializer = new Lazy<IGaldaRelClientLog>(() => ServiceProvider.GetRequiredService<IGaldaRelClientLog>());
        DeviceDiscoveryQueueInitializer = new Lazy<IDeviceDiscoveryQueue>(() => ServiceProvider.GetRequiredService<IDeviceDiscoveryQueue>());
    }

    private Lazy<IHConnectRouter> RouterInitializer { get; }
    private Lazy<IHConnectClientDirectory> ClientDirectoryInitializer { get; }
    private Lazy<IGaldaRelClientLog> ClientLogInitializer { get; }
    private Lazy<IDeviceDiscoveryQueue> DeviceDiscoveryQueueInitializer { get; }
    
    /// <summary>
    /// Returns the discovery result, or null when anything throws. Every exception is caught and
    /// logged here, so the caller's cleanup after its await always runs.
    /// </summary>
    private async Task<ConnectedDevices.Configuration.Models.DeviceConfigStreams?> DeviceDiscoveryTask(Guid id, Homematic.Api.ICcuGateway gateway, string username)
    {
        try
        {
            Logger.LogInformation("DeviceDiscoveryTask for {Username} startet ==> {ClientConfigurationHomematicXmlApiUrl}",
                username,
                gateway.ClientConfiguration.HomematicXmlApiUrl);

            // Starts as Available and is replaced only on an unsuccessful stream state, so a
            // successful run reports Available.
            var hconnectStatus = DALDANEX.HConnect.Backend.ApiClient.Enumerations.HomematicStatusEnum.Available;
            var clientLogger = ClientLog.CreateClientLogger(gateway.ClientConfiguration.Username, LogEntryCategoryEnum.Debug,
                LogEntryEventTypeEnum.DeviceDiscovery);
            var result = await gateway.DiscoverDevices(clientLogger, false);
            var state = result.StreamState;
            // Stamps the run's Guid on the result before either branch is taken.
            result.SetDeviceDiscoveryId(id);

            // Any state other than Successfull counts as a failure, and the API state is then
            // mapped to the status that gets reported.
            if (state != ConnectedDevices.Configuration.Enumerations.DeviceConfigStreamStateEnum.Successfull)
            {
                hconnectStatus = result.ApiState.ToHConnectStatus();
                Logger.LogInformation(
                    "[{Username}] {ClientConfigurationHomematicXmlApiUrl}: Finished DeviceDiscovery unsuccessfully ==> {HconnectStatus} : {ApiStateErrorMessage}",
                    username,
                    gateway.ClientConfiguration.HomematicXmlApiUrl,
                    hconnectStatus,
                    result.ApiStateErrorMessage
                );

                // Without a stored configuration for the user, the failure is neither counted nor
                // re-enqueued; only the router notification below can still happen.
                if (ClientDirectory.TryGetConfiguration(username, out var clientConfiguration))
                {
                    clientConfiguration.AddFailedDeviceDiscovery();

                    // While the configuration is under its failure limit, the same gateway goes
                    // back into the queue for a later pass.
                    if (!clientConfiguration.TooManyDiscoveryFailues)
                    {
                        Logger.LogWarning("[{Username}] ReEnqueued device discovery to process later as an error occurred",
                            username);
                        DeviceDiscoveryQueue.Enqueue(username, gateway);
                    }
                    else
                    {
                        Logger.LogWarning("[{Username}] Skipped to reenqueue a repeated device discovery due to too many device discovery failures",
                            username);
                        // Clearing the flag makes the check below notify the router of this final
                        // failure status.
                        result.FinalErrorStateReported = false;
                    }
                }
            }
            else
            {
                Logger.LogInformation(
                    "[{Username}] {ClientConfigurationHomematicXmlApiUrl}: Finished DeviceDiscovery successfully ==> {HconnectStatus}",
                    username,
                    gateway.ClientConfiguration.HomematicXmlApiUrl,
                    hconnectStatus);
            }

            if (!result.FinalErrorStateReported)
                // Prevents the disconnect state from beeing sent multiple times if the time between the regularly scheduled device discoveries is too short 
                Router.NotifyHomematicState(username, hconnectStatus);
            return result;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "A device discovery task failed");
            return null;
        }
    }

    /// <summary>
    /// Sends the message to the logger method for the given level with a fixed prefix. The
    /// exception is attached only at Error, and LogLevel.None matches no case, so nothing is
    /// written for it.
    /// </summary>
    private void LogDeviceDiscoveryHandler(string message, LogLevel logLevel = LogLevel.Debug, Exception? exception = null)
    {
        switch (logLevel)
        {
            case LogLevel.Trace:
                Logger.LogTrace("DeviceDiscovery: {Message}", message);
                break;
            case LogLevel.Debug:
                Logger.LogDebug("DeviceDiscovery: {Message}", message);
                break;
            case LogLevel.Information:
                Logger.LogInformation("DeviceDiscovery: {Message}", message);
                break;
            case LogLevel.Warning:
                Logger.LogWarning("DeviceDiscovery: {Message}", message);
                break;
            case LogLevel.Error:
                if (exception != null)
                    Logger.LogError(exception, "DeviceDiscovery: {Message}", message);
                else
                    Logger.LogError("DeviceDiscovery: {Message}", message);
                break;
            case LogLevel.Critical:
                Logger.LogCritical("DeviceDiscovery: {Message}", message);
                break;
        }
    }
    
    /// <summary>
    /// Runs one scheduling pass. It returns false only when the queue yields nothing, which makes
    /// the caller wait 3 seconds; otherwise it returns true and the next pass follows at once.
    /// </summary>
    private async Task<bool> HandleDeviceDiscoveriesInternal(CancellationToken ctk)
    {
        try
        {
            var pendingDeviceDiscoveries = DeviceDiscoveryQueue.Pending;
            var startedDeviceDiscoveries = _startedDeviceDiscoveries.Count;
            // Example: with 30 allowed and 12 accounts in the dictionary, up to 18 requests are
            // dequeued.
            var availableCapacity = MaxParallelDeviceDiscoveries - startedDeviceDiscoveries;

            if (!DeviceDiscoveryQueue.Dequeue(out var requestedDeviceDiscoveries, availableCapacity))
                return false;

            LogDeviceDiscoveryHandler($"[{MaxParallelDeviceDiscoveries}] Dequeued {requestedDeviceDiscoveries.Count} pending DeviceDiscoveries of total #{pendingDeviceDiscoveries}");

            foreach (var requestedDeviceDiscovery in requestedDeviceDiscoveries)
            {
                // StartNew with an async lambda returns as soon as the lambda reaches its first
                // await, and the task is not kept, so the pass waits for no discovery. The token
                // only stops tasks that have not started yet.
                var task = Task.Factory.StartNew(async () =>
                {
                    var id = Guid.NewGuid();
                    var gateway = requestedDeviceDiscovery.Item2;
                    var account = requestedDeviceDiscovery.Item1;
                    // Keeps one entry per account, compared case-insensitively, for as long as its
                    // discovery runs.
                    _startedDeviceDiscoveries.AddOrUpdate(account, true, (_, _) => true);
                    await DeviceDiscoveryTask(id, gateway, account);
                    // Removing the entry frees the slot for later passes.
                    _startedDeviceDiscoveries.Remove(account, out _);
                }, ctk);
            }

            // Logged right after scheduling, before the discoveries finish.
            LogDeviceDiscoveryHandler($"Processes successfully {requestedDeviceDiscoveries.Count} DeviceDiscoveries");
            return true;
        }
        catch (Exception e)
        {
            LogDeviceDiscoveryHandler("Unhandled exception occurred in DeviceDiscoveryServiceHandler.HandleDeviceDiscoveries()", LogLevel.Error, e);
            // Pauses 2 seconds after an error and returns true, so the caller adds no further
            // delay. If cancellation arrives during the pause, the delay throws out of the loop.
            await Task.Delay(2000, ctk);
            return true;
        }
    }
    
    public async Task HandleDeviceDiscoveries(CancellationToken ctk)
    {
        Logger?.LogDebug("DeviceDiscoveryServiceHandler started to handle device discovery requests");

        // Cancellation is checked only between passes; discovery tasks already started are not
        // awaited on exit.
        while (!ctk.IsCancellationRequested)
        {
            var processed = await HandleDeviceDiscoveriesInternal(ctk);
            if (!processed)
                await Task.Delay(3000, ctk);
        }

        Logger?.LogDebug("DeviceDiscoveryServiceHandler exiting due to a cancellation request");
    }
}
