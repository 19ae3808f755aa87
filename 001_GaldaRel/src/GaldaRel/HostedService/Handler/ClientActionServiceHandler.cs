/*
 * Polls a client action queue every 2.5 seconds and starts each dequeued action as a background
 * task, with a cap on how many run at once. An Initialize action first passes a per-user rate
 * check. It then clears the user's old state, builds a configuration and gateway from the backend,
 * registers both and queues the gateway for device discovery. A Remove action reports the user as
 * disconnected and clears the same state. The rate check's timestamps are shared with
 * HasInitializeLimitsExceeded.
 */
using System.Collections.Concurrent;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.HostedService.Models;
using GaldaRel.Models;
using GaldaRel.NetConfig.Interfaces;

namespace GaldaRel.HostedService.Handler;

[AutoRegisterSingleton(typeof(IClientActionServiceHandler))]
public class ClientActionServiceHandler : BaseDiServiceLoggable, IClientActionServiceHandler
{
    
    private string SettingsFileName { get; } = "appsettings.json";
    /// <summary>
    /// Keyed by a fresh Guid per started task and used only for its count, which limits how many
    /// actions the next poll may take; the bool value carries no meaning.
    /// </summary>
    private ConcurrentDictionary<Guid, bool> ActiveClientActions { get; } = new();
    
    [ResolveLazy]
    private IClientActionQueue ClientActionQueue => LazyResolver<IClientActionQueue>().Value;
    
    [ResolveLazy]
    private IHConnectClientDirectory HConnectClientDirectory => LazyResolver<IHConnectClientDirectory>().Value;
    
    [ResolveLazy]
    private IDeviceDiscoveryQueue DeviceDiscoveryQueue => LazyResolver<IDeviceDiscoveryQueue>().Value;
    
    [ResolveLazy]
    private IHConnectRouter Router => LazyResolver<IHConnectRouter>().Value;

    /// <summary>
    /// Each poll asks only for free slots; e.g. with 15 actions still active it requests at most
    /// 25.
    /// </summary>
    private static int MaxParallelClientActions => 40;
    /// <summary>
    /// For each user name, compared case-insensitively, the UTC time of each Initialize action
    /// handled.
    /// </summary>
    private ConcurrentDictionary<string, ConcurrentBag<DateTime>> TriggeredInitializations { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// UTC time of the last confirmed flooding notification per user; another notification is sent
    /// only once it is over 24 hours old.
    /// </summary>
    private ConcurrentDictionary<string, DateTime> FloodingDetected { get; } = new(StringComparer.OrdinalIgnoreCase);
    private ConcurrentDictionary<string, DateTime> LimitsExceededLast { get; } = new(StringComparer.OrdinalIgnoreCase);

    public ClientActionServiceHandler(IServiceProvider serviceProvider) : base(serviceProvider)
    {
        
    }
    
    private void LogClientStateChangeHandler(string message, LogLevel logLevel = LogLevel.Debug, Exception? exception = null)
    {
        if (exception == null)
        {
            Logger.Log(logLevel, "ClientStateChangService: {Message}", message);
        }
        else
        {
            Logger.Log(logLevel, exception, "ClientStateChangService: {Message}", message);
        }
    }

    /// <summary>
    /// Clears the client in three separate steps: directory removal with cleanup, configuration
    /// removal with delete set to false, then gateway removal. A failed step is only logged, so the
    /// later steps still run.
    /// </summary>
    private async Task RemoveClientAsync(string username)
    {
        if (HConnectClientDirectory.RemoveClientDirectory(username, cleanup: true) == false)
        {
            Logger.LogError("The ClientDirectory for user {Username} could not be removed. This should be investigated", username);
        }

        if (HConnectClientDirectory.RemoveConfiguration(username, delete: false) == false)
        {
            Logger.LogError("The Configuration for user {Username} could not be removed. This should be investigated", username);
        }

        var removeGatewayResult = await HConnectClientDirectory.RemoveGateway(username);
        if (removeGatewayResult == false)
        {
            Logger.LogError("The Gateway for user {Username} could not be removed. This should be investigated", username);
        }
    }

    /// <summary>
    /// Handles one action for one client and never throws, because the catch below logs any
    /// exception; this lets the calling task always release its slot.
    /// </summary>
    private async Task ProcessClientActionTask(ClientAction stateChange, VpnClient vpnClient)
    {
        try
        {
            var username = vpnClient.Username;
            var dir = Path.Combine(HConnectClientDirectory.ClientDirectory, username);

            var completeFilename = Path.Combine(dir, SettingsFileName);
        
            Logger.LogDebug("Dequeued ClientAction [{Username}]:{StateChange}@{VpnClientVirtualAddress}", username, stateChange, vpnClient.VirtualAddress);

            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            switch (stateChange)
            {
                case ClientAction.Initialize:
                    // The current time is stored before counting, so it counts itself: the 11th
                    // Initialize within two hours gives 11 > 10, and that action is not processed.
                    var initializations = TriggeredInitializations.GetOrAdd(username, _ => new());
                    initializations.Add(DateTime.UtcNow);
                    var recuringInit = initializations.Where(i => i >= DateTime.UtcNow.AddHours(-2)).ToList();
                    var isRecuring = recuringInit.Count > 10;
                    TriggeredInitializations.AddOrUpdate(username, initializations, (_, _) => initializations);

                    if (isRecuring)
                    {
                        // Set on every limited attempt, so HasInitializeLimitsExceeded stays true
                        // for two hours after the latest one.
                        LimitsExceededLast.AddOrUpdate(username, DateTime.UtcNow, (_, _) => DateTime.UtcNow);
                        // True, meaning a notification is due, when the user was never reported or
                        // the last report is over 24 hours old; otherwise the action is dropped.
                        var flooding = FloodingDetected.TryGetValue(username, out var floodingDetected) == false || floodingDetected < DateTime.UtcNow.AddHours(-24);
                        if (!flooding)
                        {
                            return;
                        }

                        var apiClient = ServiceProvider.ApiClient<IBackendApiClient>();
                        if (!apiClient.AuthorizationInitialized())
                        {
                            return;
                        }
                        
                        Logger.LogDebug("Client '{Username}' has too many initializations during the last 2 hours. Flooding detected. Sending notification and muting the client", username);
                        var notified = await apiClient.NotifyConnectionFloodingAsync(username);

                        if (notified)
                        {
                            // Stored only when the backend confirms, so a failed or unauthorized
                            // notification is tried again on the next limited attempt.
                            FloodingDetected.AddOrUpdate(username, DateTime.UtcNow, (_, _) => DateTime.UtcNow);
                        }
                        return;
                    }
                    
                    // A user still waiting in device discovery is not initialized again, so its
                    // queued gateway is not removed and rebuilt.
                    if (DeviceDiscoveryQueue.Contains(username))
                    {
                        return;
                    }

                    Logger.LogInformation("Detected a client to be initialized: '{Username}'", username);
                    // Old directory, configuration and gateway are cleared first, so the new
                    // configuration starts with no leftover state for this user.
                    await RemoveClientAsync(username);
                    var config = await HConnectClientDirectory.CreateConfigurationFromBackend(username, vpnClient.VirtualAddress);
                    if (config == null)
                    {
                        Logger.LogError("Unable to handle initialization of connected client: '{Username}'. Configuration could not be created", username);
                        return;
                    }

                    // The configuration is linked to the directory and the new gateway, whose
                    // settings file is appsettings.json in the user's folder under the client
                    // directory.
                    config.ClientDirectory = HConnectClientDirectory;
                    var ccu = HConnectClientDirectory.CreateGateway(config);
                    ccu.ConfigFilename = completeFilename;
                    ccu.LastSeen = DateTime.Now;
                    ccu.LastPing = DateTime.Now;
                    config.SetGateway(ccu);
                    HConnectClientDirectory.AddConfiguration(username, config);
                    var result = await HConnectClientDirectory.AddGateway(username, ccu);

                    // If the gateway is not added, the router is not told Connecting and no
                    // discovery is queued, but the configuration added above stays registered.
                    if (!result)
                    {
                        break;
                    }
                    Router.NotifyHomematicState(username, HomematicStatusEnum.Connecting);
                    DeviceDiscoveryQueue.Enqueue(username, ccu);
                    break;
                case ClientAction.Remove:
                    Logger.LogInformation("Detected a disconnected client: '{Username}'. Removing client", username);
                    Router.NotifyHomematicState(username, HomematicStatusEnum.Disconnected);
                    await RemoveClientAsync(username);
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Processing client action failed with an exception");
        }
    }

    /// <summary>
    /// One poll: takes as many actions as there are free slots and starts each on the thread pool
    /// without awaiting it, so this returns while the actions still run.
    /// </summary>
    private async Task HandleClientActionsInternalAsync()
    {
        try
        {
            var currentlyActive = ActiveClientActions.Count;
            var doDequeue = ClientActionQueue.Dequeue(out var clientStateChanges, MaxParallelClientActions - currentlyActive);
            if (!doDequeue)
            {
                return;
            }
            LogClientStateChangeHandler($"Dequeued {clientStateChanges.Count} pending ClientActions", LogLevel.Trace);
            LogClientStateChangeHandler($"Currently active ClientActions: {currentlyActive}", LogLevel.Trace);
            var addedClientStateChanges = 0;
            foreach (var (clientStateChange, vpnClient) in clientStateChanges)
            {
                addedClientStateChanges++;
                var id = Guid.NewGuid();
                // Each task adds its id when it begins and removes it when done, so the next
                // poll's count covers tasks that have begun and not finished.
                _ = Task.Run(async () =>
                {
                    ActiveClientActions.AddOrUpdate(id, _ => true, (_, _) => true);
                    await ProcessClientActionTask(clientStateChange, vpnClient);
                    ActiveClientActions.TryRemove(id, out _);
                });
            }

            await Task.CompletedTask;
            LogClientStateChangeHandler($"Added successfully {addedClientStateChanges} ClientActions. Now active: {ActiveClientActions.Count}", LogLevel.Trace);
        }
        catch (Exception e)
        {
            Logger.LogError(e, $"Unhandled exception occurred in {nameof(ClientActionServiceHandler)}.HandleClientStateChanges()");
        }
    }

    /// <summary>
    /// True only if the user went over the limit within the last two hours; e.g. limited at 10:00
    /// UTC gives true until 12:00 UTC.
    /// </summary>
    public bool HasInitializeLimitsExceeded(string username)
    {
        var lastLimitExceeding = LimitsExceededLast.TryGetValue(username, out var last);
        if (!lastLimitExceeding)
        {
            return false;
        }

        return last.AddHours(2) > DateTime.UtcNow;
    }

    public async Task HandleClientActionsAsync(CancellationToken ctk)
    {
        Logger.LogDebug($"{nameof(ClientActionServiceHandler)} started to handle device client action requests");

        while (!ctk.IsCancellationRequested)
        {
            await HandleClientActionsInternalAsync();
            if (!ctk.IsCancellationRequested)
            {
                // Cancellation during this delay makes Task.Delay throw
                // OperationCanceledException, which leaves the method without the exit log below.
                await Task.Delay(TimeSpan.FromMilliseconds(2500), ctk);
            }
        }
        
        Logger.LogDebug($"{nameof(ClientActionServiceHandler)} exiting due to a cancellation request");
    }
}
