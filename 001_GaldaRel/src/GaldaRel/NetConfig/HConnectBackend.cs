/*
 * Holds the gateway's link to the backend. Setup checks the account, secret and backend URL,
 * stores the identifying values, sets up the API client's authorization and sets Connected;
 * Shutdown clears that flag. Most calls check Connected first and, when it is false, return a
 * failure result or log a warning instead of calling the backend, while GetVirtualHueDevices calls
 * straight through. SendRouterInformationAsync sends the router id, account, mode and version
 * stored by Setup. The remaining flags are only stored here for other code to read and set.
 */
namespace GaldaRel.NetConfig;

using System;
using System.Net.Http;
using System.Threading.Tasks;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using GaldaRel.Controllers;
using GaldaRel.Models.Configuration;
using GaldaRel.NetConfig.Interfaces;
using Microsoft.Extensions.Logging;

/// <summary>
/// The connection of the gateway to the HConnect backend. It talks to the backend through the <see cref="IBackendApiClient"/>.
/// </summary>
[AutoRegisterSingleton(typeof(IHConnectBackend))]
public class HConnectBackend : BaseDiServiceLoggable, IHConnectBackend
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HConnectBackend"/> class.
    /// </summary>
    /// <param name="serviceProvider">The ASP.NET core service provider.</param>
    public HConnectBackend(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>
    /// The client is looked up through the service provider each time this property is read.
    /// </summary>
    private IBackendApiClient BackendClient => ServiceProvider.ApiClient<IBackendApiClient>();

    /// <summary>
    /// Account, ConfigurationMode, RouterId and Version are set only by Setup and go out with every
    /// router information message.
    /// </summary>
    private string Account { get; set; }

    private string ConfigurationMode { get; set; }

    private string RouterId { get; set; }

    private string Version { get; set; }

    /// <inheritdoc />
    public bool Connected { get; private set; }

    /// <inheritdoc />
    public bool ResetInitialClientListState { get; set; }

    /// <inheritdoc />
    public bool IsApplicationStarted { get; set; }

    /// <inheritdoc />
    public bool WarmupDone { get; set; }

    /// <inheritdoc />
    public bool InitialServerManagedConfigRetrieved { get; set; }

    /// <inheritdoc />
    public bool Setup(string account, string secret, string cloudServiceUrl, string masterUserScope, string configurationMode, string routerId, string homematicAddress,
        string version, string virtualIp)
    {
        // A missing account, secret or URL fails before any state changes, so a failed Setup
        // leaves Connected and the stored values as they were.
        if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(cloudServiceUrl))
        {
            Logger.LogError("Unable to set up the backend connection: account, secret and backend URL are required");
            return false;
        }

        // Only an absolute URI passes; a relative value such as "api/v1" is rejected here.
        if (!Uri.TryCreate(cloudServiceUrl, UriKind.Absolute, out _))
        {
            Logger.LogError("Unable to set up the backend connection: invalid backend URL '{CloudServiceUrl}'", cloudServiceUrl);
            return false;
        }

        Account = account;
        ConfigurationMode = configurationMode;
        RouterId = routerId;
        Version = version;

        // Authorization is initialized before Connected is set, so if this call throws, Connected
        // stays false.
        BackendClient.InitializeAuthorization(account, secret, cloudServiceUrl);
        Connected = true;

        // The secret is left out of this log entry.
        Logger.LogInformation("Backend connection set up for '{Account}' ({Mode}, router '{RouterId}', CCU '{HomematicAddress}', virtual ip '{VirtualIp}', master user scope '{Scope}') at {Url}",
            account, configurationMode, routerId, homematicAddress, virtualIp, masterUserScope, cloudServiceUrl);

        return true;
    }

    /// <inheritdoc />
    public void Shutdown()
    {
        // Only the flag changes; the stored values and client authorization stay until a later
        // Setup overwrites them.
        Connected = false;
        Logger.LogInformation("Backend connection shut down");
    }

    /// <inheritdoc />
    public async Task<CompleteClientConfiguration> GetClientConfiguration(string username, string homematicHostname)
    {
        if (!Connected)
        {
            // Callers get a failed configuration object instead of an exception, so they must
            // check HasFailure.
            return new CompleteClientConfiguration { HasFailure = true, FailureMessage = "Backend not connected" };
        }

        return await BackendClient.GetClientConfigurationAsync(username, homematicHostname);
    }

    /// <inheritdoc />
    public Task<HttpResponseMessage> GetVirtualHueDevices(string username)
    {
        // Unlike the other backend calls, this one has no Connected check and reaches the client
        // even before Setup.
        return BackendClient.GetVirtualHueDevicesAsync(username);
    }

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendHomematicEvent(string username, HomematicEvent homematicEvent)
    {
        // When not connected, an already completed failed response is returned and the backend is
        // not called.
        return Connected ? BackendClient.SendHomematicEventAsync(username, homematicEvent) : NotConnected();
    }

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendWatchableChannelEvent(string username, HomematicEvent homematicEvent)
    {
        return Connected ? BackendClient.SendWatchableChannelEventAsync(username, homematicEvent) : NotConnected();
    }

    /// <inheritdoc />
    public Task<RouterCommandResponse> SendSmsEvent(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent)
    {
        return Connected ? BackendClient.SendSmsEventAsync(username, smsEvent, homematicEvent) : NotConnected();
    }

    /// <inheritdoc />
    public async Task SendRouterInformationAsync(string title, string message, string? details = null, Exception? exception = null)
    {
        if (!Connected)
        {
            Logger.LogWarning("Router information '{Title}' not sent: backend not connected. {Message}", title, message);
            return;
        }

        // The exception is sent as its ToString text, which includes the message and stack trace.
        var sent = await BackendClient.SendRouterInformationAsync(new RouterInformation
        {
            RouterId = RouterId,
            Account = Account,
            ConfigurationMode = ConfigurationMode,
            Version = Version,
            Title = title,
            Message = message,
            Details = details,
            Exception = exception?.ToString()
        });

        // A false result only logs a warning; nothing is retried.
        if (!sent)
        {
            Logger.LogWarning("Router information '{Title}' could not be sent to the backend", title);
        }
    }

    /// <summary>
    /// Shared by the three event senders; each call builds a new failed response object.
    /// </summary>
    private static Task<RouterCommandResponse> NotConnected()
    {
        return Task.FromResult(new RouterCommandResponse { HasFailure = true, FailureMessage = "Backend not connected" });
    }
}
