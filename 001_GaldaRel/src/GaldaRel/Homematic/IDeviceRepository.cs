using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using GaldaRel.XmlRpc;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic;

/// <summary>
/// The query methods take no gateway or source argument, so they read from the state set on the
/// instance by the chained setup calls.
/// </summary>
public interface IDeviceRepository
{
    #region properties

    /// <summary>
    /// Gets the client configuration.
    /// </summary>
    /// <value>
    /// The client configuration.
    /// </value>
    HConnectClientConfiguration ClientConfiguration { get; }

    List<DeviceConfigStreamFailure> DeviceStreamFailures { get; }
    ILogger RepositoryLogger { get; }
    #endregion

    #region methods

    /// <summary>
    /// Returns IDeviceRepository, so it chains with WithRpcDeviceList and CreateDevices.
    /// </summary>
    IDeviceRepository ForGateway(ICcuGateway gateway);

    /// <summary>
    /// WithStreams and Configure return the concrete DeviceRepository rather than
    /// IDeviceRepository, so code chaining through them depends on the class, not the interface.
    /// </summary>
    DeviceRepository WithStreams(DeviceConfigStreams streams, Dictionary<BidCosInterface, string> discoveredBidCosInterfaces, Dictionary<BidCosInterface, string> unDiscoveredBidCosInterfaces, bool xmlApiOnly);

    /// <summary>
    /// Returns IDeviceRepository, so it can be chained like ForGateway.
    /// </summary>
    IDeviceRepository WithRpcDeviceList(DeviceList rpcDevicelist);

    /// <summary>
    /// Configures the with client configuration configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    DeviceRepository Configure(HConnectClientConfiguration configuration);

    /// <summary>
    /// Creates the devices.
    /// </summary>
    /// <returns></returns>
    IDeviceRepository CreateDevices();

    /// <summary>
    /// Gets the ignored device channels.
    /// </summary>
    /// <returns></returns>
    IEnumerable<IgnoredDeviceChannel> GetIgnoredDeviceChannels();

    /// <summary>
    /// Gets the program list.
    /// </summary>
    /// <returns></returns>
    ProgramList GetProgramList();

    /// <summary>
    /// Gets the room list.
    /// </summary>
    /// <returns></returns>
    RoomList GetRoomList();

    /// <summary>
    /// Gets the sysvar list.
    /// </summary>
    /// <returns></returns>
    SysvarList GetSysvarList();

    /// <summary>
    /// Gets the datapoint.
    /// </summary>
    /// <param name="iseId">The ise identifier.</param>
    /// <returns></returns>
    Datapoint GetDatapoint(int iseId);

    /// <summary>
    /// Gets the alexa compatible devices.
    /// </summary>
    /// <returns></returns>
    Task<AlexaCompatibleDevicesResult> GetAlexaCompatibleDevices();

    /// <summary>
    /// Gets the homematic channels.
    /// </summary>
    /// <param name="operatableOnly">if set to <c>true</c> [operatable only].</param>
    /// <param name="applyUserFilters">if set to <c>true</c> [apply user filters].</param>
    /// <param name="channelAddress"></param>
    /// <returns></returns>
    IEnumerable<Channel> GetHomematicChannels(bool operatableOnly = true, bool applyUserFilters = true, string channelAddress = "");
    #endregion
}
