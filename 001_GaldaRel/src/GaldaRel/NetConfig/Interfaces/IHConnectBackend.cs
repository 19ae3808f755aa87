namespace GaldaRel.NetConfig.Interfaces;

using System;
using System.Net.Http;
using System.Threading.Tasks;
using GaldaRel.Controllers;
using GaldaRel.Models.Configuration;

/// <summary>
/// The connection of the gateway to the HConnect backend.
/// </summary>
public interface IHConnectBackend
{
    /// <summary>
    /// Gets a value indicating whether the gateway is set up with the backend (account and backend URL known).
    /// </summary>
    bool Connected { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the complete VPN client inventory has to be sent to the backend again.
    /// </summary>
    bool ResetInitialClientListState { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the application has started.
    /// </summary>
    bool IsApplicationStarted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the warmup request of the skill has been answered.
    /// </summary>
    bool WarmupDone { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the server managed configuration has been received.
    /// </summary>
    bool InitialServerManagedConfigRetrieved { get; set; }

    /// <summary>
    /// Sets the connection to the backend up.
    /// </summary>
    /// <param name="account">The account of the gateway (router account or user account).</param>
    /// <param name="secret">The secret of the account.</param>
    /// <param name="cloudServiceUrl">The URL of the backend.</param>
    /// <param name="masterUserScope">The master user scope (self-hosted).</param>
    /// <param name="configurationMode">The configuration mode ("Router" for the router).</param>
    /// <param name="routerId">The id of the router.</param>
    /// <param name="homematicAddress">The address of the CCU (self-hosted).</param>
    /// <param name="version">The version of the gateway.</param>
    /// <param name="virtualIp">The virtual address of the router in the VPN.</param>
    /// <returns>True if the connection has been set up.</returns>
    bool Setup(string account, string secret, string cloudServiceUrl, string masterUserScope, string configurationMode, string routerId, string homematicAddress,
        string version, string virtualIp);

    /// <summary>
    /// Disconnects from the backend.
    /// </summary>
    void Shutdown();

    /// <summary>
    /// Gets the client configuration (settings file content) of a user from the backend.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    /// <param name="homematicHostname">The (virtual) address of the user's CCU.</param>
    Task<CompleteClientConfiguration> GetClientConfiguration(string username, string homematicHostname);

    /// <summary>
    /// Gets the virtual Hue devices of a user from the backend.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    Task<HttpResponseMessage> GetVirtualHueDevices(string username);

    /// <summary>
    /// Sends a Homematic event of a user to the backend.
    /// </summary>
    Task<RouterCommandResponse> SendHomematicEvent(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends an event of a watched channel of a user to the backend.
    /// </summary>
    Task<RouterCommandResponse> SendWatchableChannelEvent(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends a Homematic event of a user that triggers an SMS to the backend.
    /// </summary>
    Task<RouterCommandResponse> SendSmsEvent(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent);

    /// <summary>
    /// Sends an information about the router (e.g. its termination) to the backend.
    /// </summary>
    /// <param name="title">The title of the information.</param>
    /// <param name="message">The message.</param>
    /// <param name="details">Further details, or null.</param>
    /// <param name="exception">The exception the information is about, or null.</param>
    Task SendRouterInformationAsync(string title, string message, string? details = null, Exception? exception = null);
}
