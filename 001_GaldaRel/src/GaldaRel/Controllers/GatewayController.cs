using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Controllers.Base;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Enums;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.HttpFilter;
using GaldaRel.Middleware.Filter;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Controllers;

/// <summary>
/// Gateway API for the portal (006 GatewayApiClient): Alexa devices, initialization and XML-API access of the CCU of the
/// user named by the header GW-USER.
/// </summary>
[Authorize]
[Route("Gateway")]
public class GatewayController : BaseController
{
    public GatewayController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>
    /// Sends the user's devices to the Alexa Event Gateway (AddOrUpdateReport)
    /// </summary>
    [HttpGet("Alexa/ExposeDevices")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> ExposeDevices(bool includeSendEvents, string eventSourceDescription, string forScopedUsername, string scopes)
    {
        return Ok(await Scope.Gateway.ExposeDevicesAsync(eventSourceDescription, scopes?.Split(','), forScopedUsername, includeEventsInResult: includeSendEvents));
    }

    /// <summary>
    /// Sends the user's devices of an address to the Alexa Event Gateway (AddOrUpdateReport)
    /// </summary>
    [HttpGet("Alexa/ExposeDevice")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> ExposeDevice(bool includeSendEvents, string deviceAddress, string eventSourceDescription, string forScopedUsername, string scopes)
    {
        return Ok(await Scope.Gateway.ExposeDevicesAsync(eventSourceDescription, scopes?.Split(','), forScopedUsername, deviceAddress, includeSendEvents));
    }

    /// <summary>
    /// Deletes the user's devices at the Alexa Event Gateway (DeleteReport)
    /// </summary>
    [HttpGet("Alexa/DeleteDevices")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> DeleteDevices(bool includeSendEvents, string scopedUsers, bool scopedUsersOnly)
    {
        return Ok(await Scope.Gateway.DeleteDevicesAsync(Usernames(scopedUsers), scopedUsersOnly, includeEventsInResult: includeSendEvents));
    }

    /// <summary>
    /// Deletes the user's devices of an address at the Alexa Event Gateway (DeleteReport)
    /// </summary>
    [HttpGet("Alexa/DeleteDevice")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> DeleteDevice(bool includeSendEvents, string deviceAddress, string scopedUsers, bool scopedUsersOnly)
    {
        return Ok(await Scope.Gateway.DeleteDevicesAsync(Usernames(scopedUsers), scopedUsersOnly, deviceAddress, includeSendEvents));
    }

    /// <summary>
    /// Deletes the selected devices at the Alexa Event Gateway (DeleteReport)
    /// </summary>
    [HttpPost("Alexa/DeleteSelectedDevices")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> DeleteSelectedDevices(string scopedUsers, bool scopedUsersOnly, [FromBody] List<DeletableDevice> devicesToDelete)
    {
        return Ok(await Scope.Gateway.DeleteDevicesAsync(devicesToDelete, scopedUsersOnly, Usernames(scopedUsers)));
    }

    /// <summary>
    /// The user's devices that can be deleted at the Alexa Event Gateway
    /// </summary>
    [HttpGet("Alexa/DeletableDevices")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> DeletableDevices()
    {
        return Ok(await Scope.Gateway.GetDeletableDevicesAsync());
    }

    /// <summary>
    /// Initializes the RPC event interfaces of the user's CCU again and queues its device discovery
    /// </summary>
    [HttpGet("Configure/Initialize")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public async Task<IActionResult> Initialize()
    {
        if (!await ConnectAsync(ServiceProvider, Scope.Username, Scope.Gateway))
        {
            return Ok(new InitializeGatewayRequestResult
            {
                Status = InitializeGatewayStatus.Failure,
                StatusDetails = $"Die Ereignisschnittstellen der Homematic CCU Zentrale des Benutzers '{Scope.Username}' konnten nicht initialisiert werden"
            });
        }

        return Ok(new InitializeGatewayRequestResult { Status = InitializeGatewayStatus.Success });
    }

    /// <summary>
    /// Initializes the RPC event interfaces of a user's CCU and queues its device discovery (also the self-hosted CCU at the program's start)
    /// </summary>
    /// <returns>False if the RPC event interfaces could not be initialized</returns>
    internal static async Task<bool> ConnectAsync(IServiceProvider services, string username, ICcuGateway gateway)
    {
        if (!await services.GetRequiredService<IHConnectClientDirectory>().AddGateway(username, gateway))
        {
            return false;
        }

        services.GetRequiredService<IHConnectRouter>().NotifyHomematicState(username, HomematicStatusEnum.Connecting);
        services.GetRequiredService<IDeviceDiscoveryQueue>().Enqueue(username, gateway);
        return true;
    }

    /// <summary>
    /// Initializes the RPC event interfaces of every connected CCU again (e.g. after the CCU restarted)
    /// </summary>
    [AllowAnonymous]
    [HttpGet("Configure/Reconnect")]
    public async Task<IActionResult> Reconnect()
    {
        var directory = ServiceProvider.GetRequiredService<IHConnectClientDirectory>();
        var gateways = directory.ClientGateways.ToList();
        var reconnected = await Task.WhenAll(gateways.Select(g => directory.AddGateway(g.Key, g.Value)));

        return gateways.Any() && reconnected.All(r => r) ? Ok() : BadRequest("Die Homematic CCU Zentrale konnte nicht erneut verbunden werden");
    }

    /// <summary>
    /// Reads or creates the XML-API token of the user's CCU with the session of an authorized CCU url (token as base64)
    /// </summary>
    [HttpPost("CentralUnit/AddXmlApiAuthorization")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.NotNeeded)]
    public async Task<IActionResult> AddXmlApiAuthorization([FromBody] AddXmlApiAuthorizationRequest request)
    {
        var (status, token) = await ServiceProvider.XmlApiRouter(Scope.Username).AddXmlApiAuthorizationAsync(request.AuthorizedCcuUrl);

        return Ok(new AddXmlApiAuthorizationRequestResult
        {
            Status = status,
            XmlApiAuthorization = token == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(token))
        });
    }

    /// <summary>
    /// The key datapoints (PRESS_SHORT, PRESS_LONG) of the user's CCU that can be configured as doorbell event source
    /// </summary>
    [HttpGet("Homematic/DoorbellEventSourceDeviceChannelDatapoints")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public IActionResult DoorbellEventSourceDeviceChannelDatapoints()
    {
        var datapoints = Scope.Gateway.GetHomematicChannels(false, false)
                              .SelectMany(c => c.DatapointsOfType(DeviceChannelDatapointType.PressShort, DeviceChannelDatapointType.PressLong));

        return Ok(datapoints.Select(d => new DoorbellEventSourceDeviceChannelDatapoint
        {
            DeviceName = d.Channel.Devicename,
            ChannelName = d.Channel.Name,
            ChannelAddress = d.Channel.Address,
            DatapointType = HomematicEventToReportExtensions.ToEnumString(d.Type)
        }));
    }

    private static string[] Usernames(string scopedUsers) =>
        scopedUsers?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
}
