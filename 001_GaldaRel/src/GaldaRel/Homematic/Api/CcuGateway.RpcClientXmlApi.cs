/*
 * Reads and writes CCU data through the XmlApiClient of the RpcClient passed to each call. It
 * looks up the device that owns a given channel id, sets boolean system variables by name or by
 * id, and filters system variables down to those referenced by the current configuration. It also
 * rebuilds the RpcClient's in-memory device and channel lists as DevicelistDevice objects. The
 * methods do not call one another; each works only against the connection it is given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using GaldaRel.Attributes;
using GaldaRel.Cache;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.DependencyInjection.DatabaseServices;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Helpers;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Helpers;
using GaldaRel.Models;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.AlexaSmartHome.Request;
using GaldaRel.Models.AlexaSmartHome.Response;
using GaldaRel.Models.ConfigGeneratorObjects;
using GaldaRel.NetConfig;
using GaldaRel.XmlRpc;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.ApiClient;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.BtScanApi;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models.Media.Configuration.MediaChannels;
using DALDANEX.HConnect.Backend.ApiClient.Models.Media.Token;
using DALDANEX.HConnect.DataModel.Models.EntityFramework.OperationModel;
using DALDANEX.HConnect.DataModel.Models.EntityFramework.RoomModel;
using DALDANEX.HConnect.DataModel.Models.EntityFramework.SmartHomeTypeModel;
using DALDANEX.HConnect.Encryption.Utils;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.Category;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.Configuration.Datapoint;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.Configuration.DeviceConfigSet;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.Configuration.Room;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.Constraint;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Inputs.Gateway.DatapointValue;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Appliance;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Appliance.Group;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Connection;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Configuration.Datapoint;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Main;
using DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.SmartHomeType.Operation;
using DALDANEX.Homematic.ApiClient.Enums;
using DALDANEX.Homematic.ApiClient.Extensions;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Newtonsoft.Json;
using MediaModel = DALDANEX.HConnect.GatewaySetupApp.Backend.Api.ApiClient.Projections.Gateway.Configuration.DeviceConfigSet.MediaModel;

namespace GaldaRel.Homematic.Api;

public partial class CcuGateway : ICcuGateway
{
    /// <summary>
    /// Finds the device that has a channel whose Id equals switchId, expecting at most one. It then
    /// reloads that device's channels and passes it through ExtendDevice. It returns null when no
    /// device owns the channel.
    /// </summary>
    public async Task<Device?> GetSwitchDeviceAsync(int switchId,
        RpcClient rpcClient)
    {
        var xmlApiClient = rpcClient.XmlApiClient;

        var device = await xmlApiClient.Devicelist
           .Where(d => d.Channels.Any(x => x.Id == switchId))
           .SingleOrDefaultAsync();

        if (device == null)
        {
            return null;
        }

        // The channels that came with the device list entry are replaced by every entry in the
        // channel list whose ParentId matches the device Id, so ExtendDevice works on the channel
        // list's view.
        var channels = await xmlApiClient.Channellist.Where(c => c.ParentId == device.Id)
           .ToListAsync();

        device.Channels = channels;

        var extendedDevice = await this.ExtendDevice(device,
            rpcClient);

        return extendedDevice;
    }

    /// <summary>
    /// The name match ignores case, so "Alarm" and "ALARM" find the same variable. It returns false
    /// without sending anything when no variable matches.
    /// </summary>
    public async Task<bool> SetSystemVariableValueAsync(bool value,
        string systemVariableName,
        RpcClient rpcClient)
    {
        var xmlApiClient = rpcClient.XmlApiClient;

        var systemVariables = await xmlApiClient.Sysvarlist.SingleOrDefaultAsync(sv => sv.Name.Equals(systemVariableName,
            StringComparison.OrdinalIgnoreCase));

        if (systemVariables == null)
        {
            return false;
        }

        // The write is addressed by numeric id, so the IseId string is converted here. A
        // non-numeric IseId makes Convert.ToInt32 throw instead of returning false.
        int systemVariableId = Convert.ToInt32(systemVariables.IseId);

        bool success = await xmlApiClient.Statechange.SetSystemVariableValueAsync(value,
            systemVariableId);

        return success;
    }

    /// <summary>
    /// This overload checks only that the id exists before writing. The check compares IseId with
    /// the id's decimal text, so an IseId stored as "0042" would not match 42.
    /// </summary>
    public async Task<bool> SetSystemVariableValueAsync(bool value,
        int systemVariableId,
        RpcClient rpcClient)
    {
        var xmlApiClient = rpcClient.XmlApiClient;

        var systemVariables = await xmlApiClient.Sysvarlist.SingleOrDefaultAsync(sv => sv.IseId == systemVariableId.ToString());

        if (systemVariables == null)
        {
            return false;
        }

        // The caller's id is used directly, as the lookup above already proved it matches an
        // IseId.
        bool success = await xmlApiClient.Statechange.SetSystemVariableValueAsync(value,
            systemVariableId);

        return success;
    }

    /// <summary>
    /// Requests the full system variable list from sysvarlist.cgi and keeps only the variables
    /// whose IseId is among the ids the current configuration uses across all Homematic datapoints.
    /// </summary>
    public async Task<IEnumerable<Systemvariable>> GetAllConfiguredSystemVariablesAsync(RpcClient rpcClient)
    {
        var xmlApiClient = rpcClient.XmlApiClient;

        var allSystemVariables = await xmlApiClient.MakeRequestAsync<Systemvariablelist>("sysvarlist.cgi");

        var queryIds = this.GetAllCurrentConfigurationIdsInElements(Datapoints.AllHomematicDatapoints);

        // The Where is deferred, so each IseId is converted and tested only when the caller
        // enumerates the result. A non-numeric IseId throws at that point, not here.
        var mySysVariables = allSystemVariables?.Systemvariable
            .Where(sv => queryIds.Contains(Convert.ToInt32(sv.IseId)));

        // A null response yields an empty sequence instead of null.
        return mySysVariables ?? Array.Empty<Systemvariable>();
    }

    /// <summary>
    /// This is a lazy iterator, so rpcClient.Devices and Channels are read only when the caller
    /// enumerates, and each device is built just before it is yielded. The result repeats the work
    /// on every enumeration.
    /// </summary>
    public IEnumerable<DevicelistDevice> ConvertInterfaceSettingsToDeviceListAsync(RpcClient rpcClient)
    {
        foreach (var rpcDevice in rpcClient.Devices)
        {
            var dxd = new DevicelistDevice
            {
                Address = rpcDevice.DeviceAddress,
                DeviceType = rpcDevice.DeviceType,

                Interface = rpcDevice.Interface,
                Channels = new List<DevicelistChannel>()
            };

            // Channels are linked to their device by matching Parent to the device address.
            // Channels with Index 0 are left out of every device.
            var rpcChannels = rpcClient.Channels
               .Where(rpcc => rpcc.Parent == rpcDevice.DeviceAddress && rpcc.Index != 0);

            foreach (var rpcChannel in rpcChannels)
            {
                // Maps the RPC channel type name to a type code string in the XML API format.
                // Several names share one code: "SWITCH_TRANSMIT" and "WINDOW_SWITCH_RECEIVER"
                // both give "26". Any name not listed, such as "FOO", gives "0".
                var channelType = rpcChannel.ChannelType switch
                {
                    "LUXMETER" => "17",
                    "KEY" => "32",
                    "POWERMETER" => "17",
                    "WS_TH" => "17",
                    "WS_CS" => "17",
                    "EVENT_INTERFACE" => "17",
                    "SENSOR" => "17",
                    "BLIND" => "36",
                    "SHUTTER_CONTACT" => "37",
                    "VIRTUAL_KEY" => "29",
                    "SWITCH" => "26",
                    "DIMMER" => "27",
                    "WEATHER" => "22",
                    "WEATHER_RECEIVER" => "22",
                    "WEATHER_TRANSMIT" => "22",
                    "SYSTEM" => "17",
                    "VIRTUAL_DIMMER" => "27",
                    "CONDITION_POWER" => "17",
                    "CONDITION_CURRENT" => "17",
                    "CONDITION_VOLTAGE" => "17",
                    "CONDITION_FREQUENCY" => "17",
                    "MOTION_DETECTOR" => "17",
                    "POWERMETER_IGL" => "17",
                    "SMOKE_DETECTOR" => "17",
                    "SMOKE_DETECTOR_TEAM_V2" => "17",
                    "THERMALCONTROL_TRANSMIT" => "17",
                    "SWITCH_TRANSMIT" => "26",
                    "SIGNAL_CHIME" => "17",
                    "REMOTECONTROL_RECEIVER" => "17",
                    "SWITCH_INTERFACE" => "26",
                    "WINDOW_SWITCH_RECEIVER" => "26",
                    "CLIMATECONTROL_RECEIVER" => "17",
                    "CLIMATECONTROL_RT_RECEIVER" => "17",
                    "CLIMATECONTROL_RT_TRANSCEIVER" => "17",
                    "WRAPPER" => "17",
                    _ => "0"
                };

                // Only Address, Index, Type, Direction and AesAvailable come from the RPC channel.
                // Every other field is set to the same fixed value for all channels. AesActive is
                // lower-cased, so True becomes "true".
                dxd.Channels.Add(new DevicelistChannel
                {
                    Address = rpcChannel.ChannelAddress,
                    Index = rpcChannel.Index.ToString(),
                    Type = channelType,
                    Direction = this.GetDirectionString(rpcChannel.Direction),
                    AesAvailable = rpcChannel.AesActive.ToString().ToLower(),
                    Operate = "true",
                    ParentDevice = "0",
                    ReadyConfig = "true",
                    TransmissionMode = "DEFAULT",
                    Visible = "true",
                    GroupPartner = string.Empty,
                });
            }

            // The device is yielded only after all of its channels are added, so callers never see
            // a partly filled Channels list.
            yield return dxd;
        }
    }
}
