/*
 * Runs a polling loop that, while the router is in real-router mode, takes trigger commands from a
 * connection queue, fetches VPN client inventories from the OpenVPN admin API, sends them to the
 * backend and then enqueues per-client initialize or remove actions. HandleClientConnectionsAsync
 * calls HandleClientConnectionsInternalAsync repeatedly and waits for the delay it returns. The
 * internal step folds triggers into two sticky pending flags, so a trigger seen while the backend
 * is offline, or one whose send failed, is retried on a later pass. The first successful pass, or
 * any pass while the backend's reset state is set, sends the complete inventory; otherwise only
 * changes are sent.
 */
using GaldaRel.HostedService.Enums;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.HostedService.Models;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;

using VpnClientState = DALDANEX.HConnect.Backend.ApiClient.Enumerations.VpnClientState;

namespace GaldaRel.HostedService.Handler;

[AutoRegisterSingleton(typeof(IClientConnectionServiceHandler))]
public class ClientConnectionServiceHandler : BaseDiServiceLoggable, IClientConnectionServiceHandler
{
    /// <summary>
    /// Outcome of one trigger handler: NotNeeded when nothing is pending, Failed when the admin
    /// client returned null or the backend reported no success, and Handled once the backend
    /// accepted the data.
    /// </summary>
    private enum HandleClientTriggerResult
    {
        NotNeeded,
        Failed,
        Handled
    }
    
    #region Private properties

    [ResolveLazy] private IHConnectBackend Backend => LazyResolver<IHConnectBackend>().Value;

    [ResolveLazy] private IHConnectRouter Router => LazyResolver<IHConnectRouter>().Value;

    [ResolveLazy] private IClientConnectionQueue ClientConnectionQueue => LazyResolver<IClientConnectionQueue>().Value;

    [ResolveLazy]
    private IOpenVpnAdminApiClient OpenVpnAdminClient => LazyResolver<IOpenVpnAdminApiClient>().Value;

    [ResolveLazy] private IBackendApiClient BackendClient => LazyResolver<IBackendApiClient>().Value;

    [ResolveLazy] private IClientActionQueue ClientActionQueue => LazyResolver<IClientActionQueue>().Value;

    /// <summary>
    /// Reads and writes the reset flag held on the Backend service. While it is true every pass
    /// sends the complete inventory, and it is cleared only after a complete inventory was Handled.
    /// </summary>
    private bool ResetInitialClientList
    {
        get => Backend.ResetInitialClientListState;
        set => Backend.ResetInitialClientListState = value;
    }

    /// <summary>
    /// Throttles the offline warning: counts offline checks since the last warning and is reset to
    /// zero each time the warning is logged.
    /// </summary>
    private int NotConnectedCounter { get; set; }

    /// <summary>
    /// Incremented once per check that finds the backend offline and reset to zero by the first
    /// connected check; its value is logged as it stands.
    /// </summary>
    private int NotConnectedSeconds { get; set; }

    /// <summary>
    /// Returns TRUE only, if web service is connected and the client action handler is allowed to proceed
    /// </summary>
    private bool CheckWebServiceConnection()
    {
        // Skip until connection to the backend is established because the possibly received
        // inventory or client actions can not be sent until backend can be reached
        if (!Backend.Connected)
        {
            // Example: after ten consecutive offline checks the warning is logged on the tenth and
            // the counter restarts, so the next warning comes on the twentieth while the seconds
            // value keeps growing.
            NotConnectedCounter++;
            NotConnectedSeconds++;

            // Log warning message only every N times that the web service is not connected to avoid filling the log file
            if (NotConnectedCounter < 10) return false;

            Logger.LogWarning(
                "Router ist still waiting for established connection to webservice. Unconnected seconds: {Seconds}",
                NotConnectedSeconds);
            NotConnectedCounter = 0;
            return false;
        }

        NotConnectedSeconds = 0;
        return true;
    }

    /// <summary>
    /// False until the first complete inventory is Handled; until then every pass requests the
    /// complete inventory.
    /// </summary>
    private bool InventoryInitialized { get; set; }
    
    /// <summary>
    /// Sticky: set by a TriggerRegularClient command or by a complete-inventory requirement, and
    /// cleared only when the regular handler returns Handled, so failed or skipped passes are
    /// retried.
    /// </summary>
    private bool PendingClientActions { get; set; }

    /// <summary>
    /// Sticky like PendingClientActions, but for TriggerOpenVpnClient; cleared only when the
    /// OpenVPN handler returns Handled.
    /// </summary>
    private bool PendingOpenVpnClientActions { get; set; }

    #endregion
    
    #region Handle functions

    private async Task<HandleClientTriggerResult> PossibleHandleOpenVpnClientTriggerAsync(
        IEnumerable<ClientConnectionCommand> clientActions)
    {
        Logger.LogDebug("Retrieving complete inventory of openvpn clients from openvpn");
        // Runs when a trigger is still pending from an earlier pass or appears in the batch
        // dequeued on this pass.
        var completeInventory = PendingOpenVpnClientActions
                                || clientActions.Any(ca => ca == ClientConnectionCommand.TriggerOpenVpnClient);
        if (!completeInventory)
        {
            return HandleClientTriggerResult.NotNeeded;
        }

        var inventory = completeInventory
            ? await OpenVpnAdminClient.TotalRemoteInventoryAsync()
            : new List<DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models.OpenVpnClientState>();
        // A null inventory counts as a failed fetch; an empty list is still sent to the backend.
        if (inventory is null)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully retrieved #{Count} openvpn clients", inventory.Count);
        // Every OpenVPN client is reported as Connecting, whatever its remote state.
        var newVpnClients = inventory.Select(i => new VpnClient
        {
            Username = i.Username,
            VirtualAddress = i.VirtualIpAddress,
            State = VpnClientState.Connecting
        }).ToList();

        Logger.LogDebug("Sending openvpn clients to backend");
        // Unlike the regular handlers, no client actions are enqueued after this send.
        var (success, response) =
            await BackendClient.InitialOpenVpnClientInventoryAsync(Router.RouterConfiguration.Id, newVpnClients);
        if (!success)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully sent openvpn clients to backend: '{Result}'", response);

        Logger.LogDebug("Successfully processed inventory of openvpn clients from openvpn");
        return HandleClientTriggerResult.Handled;
    }

    /// <summary>
    /// Sends initially retrieved inventory to backend
    /// </summary>
    /// <remarks>Exceptions intentionally doesn't get catched</remarks>
    /// <see cref="IClientActionServiceHandler.HandleClientActionsAsync" />
    private async Task<HandleClientTriggerResult> HandleRegularClientTriggerCompleteInventory()
    {
        Logger.LogDebug("Retrieving complete inventory of vpn clients from openvpn");
        var inventory = await OpenVpnAdminClient.InitialInventoryAsync();
        // A null result means the fetch failed; the caller then waits 30 seconds and
        // PendingClientActions stays set for a retry.
        if (inventory is null)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully retrieved #{Count} vpn clients", inventory.Count);
        var newVpnClients = inventory.Select(i => new VpnClient
        {
            Username = i.Username,
            VirtualAddress = i.VirtualIpAddress,
            State = VpnClientState.Connecting
        }).ToList();

        Logger.LogDebug("Sending vpn clients to backend");
        var (success, response) = await BackendClient.InitialVpnClientInventoryAsync(Router.RouterConfiguration.Id,
            newVpnClients);
        if (!success)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully sent vpn clients to backend: '{Result}'. Enqueueing gateway client actions",
            response);

        // Initialize all clients that are connected at this point in time
        // all other clients get initialized when they established their connection
        newVpnClients.ForEach(vpnClient => { ClientActionQueue.Enqueue(ClientAction.Initialize, vpnClient); });

        Logger.LogDebug("Successfully processed inventory of vpn clients from openvpn");
        return HandleClientTriggerResult.Handled;
    }


    /// <summary>
    /// Sends changed vpn client inventory to backend
    /// </summary>
    /// <see cref="IClientActionServiceHandler.HandleClientActionsAsync" />
    private async Task<HandleClientTriggerResult> HandleRegularClientTriggerChangedInventory()
    {
        Logger.LogDebug("Retrieving changes from inventory of vpn clients from openvpn");
        var inventory = await OpenVpnAdminClient.ChangedInventoryAsync();
        if (inventory is null)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully retrieved #{Count} vpn clients", inventory.Count);
        // Reconnecting is reported as Connecting. An unmapped state change throws out of this
        // method into the loop's catch, which logs it and waits 10 seconds, while
        // PendingClientActions stays set.
        var updatedVpnClients = inventory.Select(i => new VpnClient
        {
            Username = i.Username,
            VirtualAddress = i.VirtualIpAddress,
            State = i.StateChange switch
            {
                DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations.OpenVpnClientStateChange.Connecting => VpnClientState.Connecting,
                DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations.OpenVpnClientStateChange.Reconnecting => VpnClientState
                    .Connecting,
                DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations.OpenVpnClientStateChange.Connected => VpnClientState.Connected,
                DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations.OpenVpnClientStateChange.Disconnected => VpnClientState
                    .Disconnected,
                _ => throw new ArgumentOutOfRangeException($"State change value of '{i.StateChange}' is not handled")
            }
        }).ToList();

        Logger.LogDebug("Sending changed vpn clients to backend");
        var (success, response) = await BackendClient.UpdateVpnClientInventoryAsync(Router.RouterConfiguration.Id,
            updatedVpnClients);
        if (!success)
        {
            return HandleClientTriggerResult.Failed;
        }

        Logger.LogDebug("Successfully sent vpn clients to backend: '{Result}'. Enqueueing gateway client actions",
            response);

        // Initialize all clients that are connected at this point in time
        // all other clients get initialized when they established their connection
        updatedVpnClients.ForEach(vpnClient =>
        {
            // Example: a client reported as Reconnecting was mapped to Connecting above and so
            // gets Initialize; only Disconnected clients get Remove.
            var action = vpnClient.State switch
            {
                VpnClientState.Connecting or VpnClientState.Connected => ClientAction.Initialize,
                VpnClientState.Disconnected => ClientAction.Remove,
                _ => throw new ArgumentOutOfRangeException($"Client state of '{vpnClient.State}' is not handled")
            };

            ClientActionQueue.Enqueue(action, vpnClient);
        });

        Logger.LogDebug("Successfully processed changed inventory of vpn clients from openvpn");
        return HandleClientTriggerResult.Handled;
    }

    /// <summary>
    /// Sends vpn client inventory to backend
    /// </summary>
    /// <param name="completeInventory">If set to TRUE, the complete inventory gets collected otherwise only last changes are retrieved</param>
    /// <see cref="IClientActionServiceHandler.HandleClientActionsAsync" />
    /// <remarks>Exceptions intentionally doesn't get catched</remarks>
    private async Task<HandleClientTriggerResult> PossibleHandleRegularClientTriggerAsync(bool completeInventory)
    {
        // The caller sets this flag whenever a complete inventory is required, so a complete send
        // is never skipped here.
        if (!PendingClientActions)
        {
            return HandleClientTriggerResult.NotNeeded;
        }

        // The complete path also enqueues Initialize for every client, while the changed path
        // picks Initialize or Remove per client.
        return completeInventory
            ? await HandleRegularClientTriggerCompleteInventory()
            : await HandleRegularClientTriggerChangedInventory();
    }

    #endregion
    
    #region IClientConnectionServiceHandler

    private async Task<TimeSpan> HandleClientConnectionsInternalAsync()
    {
        // The return value is used as the count of commands still queued; a positive count
        // shortens the next delay to one second.
        var remainingInQueue = ClientConnectionQueue.TryDequeue(out var clientActions, 100);

        // Evaluated once per pass and passed on, so the flags cleared further down change only
        // after the pass that actually sent the complete inventory.
        var completeInventory = ResetInitialClientList || !InventoryInitialized;
        // Called on every pass, even with nothing pending, so the offline counters advance on each
        // check.
        var webServiceConnected = CheckWebServiceConnection();

        // Commands are dequeued even while the backend is offline; folding them into these flags
        // keeps them from being lost until a later connected pass handles them.
        PendingClientActions = PendingClientActions
                               || clientActions.Any(ca => ca == ClientConnectionCommand.TriggerRegularClient)
                               || completeInventory;

        PendingOpenVpnClientActions = PendingOpenVpnClientActions
                                      || clientActions.Any(ca => ca == ClientConnectionCommand.TriggerOpenVpnClient);

        // With no connection, or with nothing pending, the next check comes after 15 seconds; only
        // the offline case logs a warning.
        if (!webServiceConnected || (!PendingClientActions && !PendingOpenVpnClientActions))
        {
            if (!webServiceConnected)
            {
                Logger.LogWarning(
                    "Prevented client connection handling because backend is not connected. Delay next check for 15 seconds");
            }

            return TimeSpan.FromSeconds(15);
        }

        // Analyze the enqueued actions
        var openVpnResult = await PossibleHandleOpenVpnClientTriggerAsync(clientActions);
        if (openVpnResult == HandleClientTriggerResult.Handled)
        {
            PendingOpenVpnClientActions = false;
        }
        else if (openVpnResult == HandleClientTriggerResult.Failed)
        {
            Logger.LogWarning("OpenVPN inventory could not be retrieved or sent. It will be retried on the next check");
        }
        var result = await PossibleHandleRegularClientTriggerAsync(completeInventory);

        // The delay depends only on the regular handler's result: 30 seconds after Failed,
        // otherwise 1 second if commands remain queued and 10 seconds if not.
        switch (result)
        {
            case HandleClientTriggerResult.Failed:
                Logger.LogWarning(
                    "Inventory could not pre retrieved from router. Delay next check for 30 seconds");
                return TimeSpan.FromSeconds(30);
            case HandleClientTriggerResult.NotNeeded:
                return remainingInQueue > 0 ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(10);
            case HandleClientTriggerResult.Handled:
                // If the initialization is requested, reset the reset state
                if (ResetInitialClientList && completeInventory)
                {
                    ResetInitialClientList = false;
                }

                // If the inventory has been initialized, store the result for following requests
                if (!InventoryInitialized && completeInventory)
                {
                    InventoryInitialized = true;
                }

                // A Handled changed-inventory pass clears the flag as well, so the next pass runs
                // only on a new trigger.
                PendingClientActions = false;
                return remainingInQueue > 0 ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(10);
            default:
                throw new ArgumentOutOfRangeException($"Handle trigger result enum member '{result}' is not handled");
        }
    }

    public async Task HandleClientConnectionsAsync(CancellationToken ctk)
    {
        // In any mode other than RealRouter the method returns at once and no loop runs.
        if (Router.Mode != RouterMode.RealRouter)
        {
            Logger.LogInformation(
                "Gateway is not configured to act as central router. Skipping client action handling");
            return;
        }

        Logger.LogInformation("Client actions will be handled until the service stops");
        Logger.LogDebug("ClientActionServiceHandler started to handle device client state change requests");

        while (!ctk.IsCancellationRequested)
        {
            try
            {
                var nextCheck = await HandleClientConnectionsInternalAsync();

                // Passing the token lets cancellation end the wait early with a
                // TaskCanceledException.
                await Task.Delay(nextCheck, ctk);
            }
            catch (Exception ex)
            {
                // Only a cancellation caused by this token ends the loop; any other exception,
                // including a cancellation from elsewhere, is logged and the loop continues.
                if (ex is TaskCanceledException && ctk.IsCancellationRequested)
                {
                    Logger.LogDebug("ClientActionServiceHandler exiting due to a cancellation request");
                    break;
                }

                Logger.LogError(ex,
                    "Client action handling ClientActionServiceHandler.HandleClientActionsAsync() failed with an exception. Continuing to process further client actions after 10 seconds");

                // This wait also observes the token; a cancellation during it is thrown out of the
                // method instead of being caught here.
                await Task.Delay(TimeSpan.FromSeconds(10), ctk);
            }
        }
    }

    #endregion

    #region Constructor

    /// <inheritdoc cref="BaseDiServiceLoggable(IServiceProvider)" />
    public ClientConnectionServiceHandler(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    #endregion
}
