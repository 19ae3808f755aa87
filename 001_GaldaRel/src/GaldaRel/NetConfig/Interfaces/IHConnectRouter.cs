namespace GaldaRel.NetConfig.Interfaces;

using System.Net.Http;
using System.Threading.Tasks;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Controllers;
using GaldaRel.Homematic.Api;
using GaldaRel.Models.Configuration;

/// <summary>
/// The router: gateways of the clients, backend and the router configuration.
/// </summary>
public interface IHConnectRouter
{
    /// <summary>
    /// Gets the configuration of the router.
    /// </summary>
    RouterConfiguration RouterConfiguration { get; }

    /// <summary>
    /// Gets the mode the gateway runs in (setting <c>GatewayMode</c>).
    /// </summary>
    RouterMode Mode { get; }

    /// <summary>
    /// Gets or sets the docker host of a self-hosted gateway.
    /// </summary>
    string DockerHost { get; set; }

    /// <summary>
    /// Gets the connection to the HConnect backend.
    /// </summary>
    IHConnectBackend HConnectBackend { get; }

    /// <summary>
    /// Gets the virtual Hue devices of a user from the backend.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    Task<HttpResponseMessage> GetVirtualHueDevices(string username);

    /// <summary>
    /// Reports a Homematic event of a user to the backend.
    /// </summary>
    Task<RouterCommandResponse> ReportHomematicEventToHConnect(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Reports a Homematic event of a user that triggers an SMS to the backend.
    /// </summary>
    Task<RouterCommandResponse> ReportSmsEventToHConnect(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent);

    /// <summary>
    /// Reports an event of a watched channel of a user to the backend.
    /// </summary>
    Task<RouterCommandResponse> ReportEventToHConnect(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Gets the gateway of a user; throws while the router is not set up and running.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    /// <returns>The gateway, or null if the user has none.</returns>
    ICcuGateway GetGateway(string username);

    /// <summary>
    /// Sets the router up as a self-hosted gateway for one CCU.
    /// </summary>
    void SetupSelfHostedRouter();

    /// <summary>
    /// Sets the router up as router of the VPN clients.
    /// </summary>
    /// <param name="configuration">The configuration of the router.</param>
    bool SetupRouter(RouterConfiguration configuration);

    /// <summary>
    /// Connects a self-hosted gateway to the backend.
    /// </summary>
    bool SetupWebserviceAsSelfHostedRouter(string userAccount, string accountSecret, string cloudServiceUrl, string masterUserScope, string configurationMode,
        string homematicAddress, string version, string dockerHost);

    /// <summary>
    /// Connects the router to the backend.
    /// </summary>
    bool SetupWebserviceAsRouter(string adminPassword, string cloudServiceUrl, string version, string virtualIpAddress);

    /// <summary>
    /// Starts the router (the BIN-RPC server).
    /// </summary>
    bool Start();

    /// <summary>
    /// Stops the router and disconnects it from the backend.
    /// </summary>
    void Stop();

    /// <summary>
    /// Queues a state of a user's CCU to report to the backend.
    /// </summary>
    void NotifyHomematicState(string username, HomematicStatusEnum homematicState);
}
