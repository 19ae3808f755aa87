/*
 * Resolves Alexa smart home devices and their operable channels from a spoken room name, and
 * prepares and sends endpoint reports to the Alexa event gateway. Room names are compared through
 * ColognePhonetic codes, so that a spoken name can match a stored room name that is spelled
 * differently. Three variants of the room are tried: the room itself, the room with "zimmer"
 * appended, and the room with the last word of a prefix in front. Device lookups start from
 * GetValidAlexaSmartHomeDevices for the given scope or scopes. GetEndpointsToExpose builds the
 * endpoint list that ExposeEndpoints then sends as one AddOrUpdateReport event.
 */
#region using

using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Models;
using DALDANEX.TarManager;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.Controller;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

#endregion

namespace GaldaRel.Homematic.Api;

public partial class CcuGateway : ICcuGateway
{
    #region Public methods
    #region Device discovery

    /// <summary>
    /// Returns heater devices keyed by the IseId of the device that owns the matching channel.
    /// Unless getResultsForStateChannels is set, the result is narrowed in two passes: virtual
    /// heater group devices first displace real devices in the same room, then room thermostats
    /// displace the other devices in their rooms.
    /// </summary>
    public Dictionary<int, AlexaSmartHomeDevice> GetAlexaHeaterDevicesWithPhonetic(string scope,
                                                                                   string requestedRoom,
                                                                                   string roomPrefix,
                                                                                   bool getResultsForStateChannels)
    {
        var roomPhonetic = string.IsNullOrEmpty(requestedRoom) ? string.Empty : ColognePhonetic.Phonetic(requestedRoom);
        // The alternative is only built when the room name does not already contain "zimmer",
        // ignoring case; for example "Bad" also tries the code of "Badzimmer", while
        // "Schlafzimmer" gets an empty alternative and is skipped in the filter.
        var alternativeRoomPhonetic = string.IsNullOrEmpty(requestedRoom) ? string.Empty : requestedRoom.Contains("Zimmer", StringComparison.OrdinalIgnoreCase) ? string.Empty : ColognePhonetic.Phonetic(requestedRoom + "zimmer");
        var roomPrefixPhonetic = string.Empty;
        if (!string.IsNullOrEmpty(roomPrefix))
        {
            // Only the last word of a multi-word prefix is used, so a prefix "erster Stock" with
            // room "Bad" yields the code of "Stock Bad".
            if (roomPrefix.Contains(' '))
            {
                var parts = roomPrefix.Split(' ');
                roomPrefixPhonetic = ColognePhonetic.Phonetic(parts[^1] + " " + requestedRoom);
            }
            else
            {
                roomPrefixPhonetic = ColognePhonetic.Phonetic(roomPrefix + " " + requestedRoom);
            }
        }
        var scopedValidDevices = GetValidAlexaSmartHomeDevices(scope);
        var realDevices = scopedValidDevices.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);
        var heaterRealDevices = realDevices.Where(rd => rd.ThermostateDeviceType is ThermostateDeviceTypeEnum.NormalThermostate or ThermostateDeviceTypeEnum.RoomThermostate);
        var temporaryHeaterDevicesTuple = new Dictionary<int, AlexaSmartHomeDevice>();
        foreach (var heaterRealDevice in heaterRealDevices)
        {
            // An empty requested room takes every channel, and so does an empty roomPhonetic,
            // because every string contains the empty string; the alternative and prefix codes are
            // tested only when they are not empty.
            foreach (var operatableChannel in heaterRealDevice.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) // if requested room is empty or null add all
                                                                                         || ColognePhonetic.Phonetic(oc.Rooms).Contains(roomPhonetic, StringComparison.OrdinalIgnoreCase) // also add if requested room is inside of found ORooms
                                                                                         || !string.IsNullOrEmpty(alternativeRoomPhonetic) && ColognePhonetic.Phonetic(oc.Rooms).Contains(alternativeRoomPhonetic, StringComparison.OrdinalIgnoreCase)
                                                                                         || !string.IsNullOrEmpty(roomPrefixPhonetic) && ColognePhonetic.Phonetic(oc.Rooms).Contains(roomPrefixPhonetic, StringComparison.OrdinalIgnoreCase)))
            {
                // Only channels that can set a target temperature count as heaters.
                if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.Equals(OperationDatapointNameEnum.setTargetTemperature)))
                {
                    // TryAdd keeps the first device seen for an IseId, so a device with several
                    // matching channels appears once.
                    temporaryHeaterDevicesTuple.TryAdd(operatableChannel.Device.IseId, heaterRealDevice);
                }
            }
        }

        var virtualHeaterGroupDevicess = temporaryHeaterDevicesTuple.Where(qd => qd.Value.IsVirtualHeaterGroupDevice);
        // Materialised so that enumerating it is not affected by the removals from the dictionary
        // below.
        var realDevicess = temporaryHeaterDevicesTuple.Where(qd => !qd.Value.IsVirtualHeaterGroupDevice).ToList();
        List<int> devicesToRemove = new();
        // State-channel requests keep every match; the pruning only applies to operation requests.
        if (!getResultsForStateChannels)
        {
            foreach (var virtualHeaterGroupDevices in virtualHeaterGroupDevicess)
            {
                var requestedRooms = virtualHeaterGroupDevices.Value.Rooms.ToList();
                foreach (var realDeviceEntry in realDevicess)
                {
                    foreach (var requestedRoom1 in requestedRooms)
                    {
                        // The first shared room, compared ignoring case, is enough to mark the
                        // real device, so the inner loop breaks; for example a virtual group in
                        // "Bad" marks a real thermostat also in "Bad".
                        if (realDeviceEntry.Value.Rooms.Contains(requestedRoom1, StringComparison.OrdinalIgnoreCase)
                         && temporaryHeaterDevicesTuple.ContainsKey(realDeviceEntry.Key))
                        {
                            devicesToRemove.Add(realDeviceEntry.Key);
                            break;
                        }
                    }
                }
            }
            // Removal is deferred until the loops finish, because the lazy queries above still
            // enumerate the dictionary; Distinct avoids removing a key twice when several groups
            // share its room.
            foreach (var deviceToRemove in devicesToRemove.Distinct())
            {
                temporaryHeaterDevicesTuple.Remove(deviceToRemove);
            }
        }
        // Evaluated against the dictionary as it stands after the first pass, so devices removed
        // there take no part in this one.
        var roomHeaterRealDevices = temporaryHeaterDevicesTuple.Where(qd => qd.Value.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate);
        // Everything that is not a room thermostat, virtual heater groups included, can be
        // displaced by a room thermostat sharing a room.
        var normalHeaterDevicess = temporaryHeaterDevicesTuple.Where(qd => qd.Value.ThermostateDeviceType != ThermostateDeviceTypeEnum.RoomThermostate).ToList();
        devicesToRemove = new();
        if (!getResultsForStateChannels)
        {
            foreach (var roomHeaterRealDevice in roomHeaterRealDevices)
            {
                var requestedRooms = roomHeaterRealDevice.Value.Rooms.ToList();
                foreach (var normalHeaterDevices in normalHeaterDevicess)
                {
                    foreach (var requestedRoom1 in requestedRooms)
                    {
                        if (normalHeaterDevices.Value.Rooms.Contains(requestedRoom1, StringComparison.OrdinalIgnoreCase)
                         && temporaryHeaterDevicesTuple.ContainsKey(normalHeaterDevices.Key))
                        {
                            devicesToRemove.Add(normalHeaterDevices.Key);
                            break;
                        }
                    }
                }
            }
            foreach (var deviceToRemove in devicesToRemove.Distinct())
            {
                temporaryHeaterDevicesTuple.Remove(deviceToRemove);
            }
        }
        return temporaryHeaterDevicesTuple;
    }
    /// <summary>
    /// Collects channels in scope that support the given datapoint operation and whose rooms match
    /// the room phonetically; direct matches come first, then "zimmer" matches, then prefix
    /// matches, each later group leaving out channels already found.
    /// </summary>
    public IEnumerable<OperatableChannel> GetOperatableChannels(string scope, string room, string roomPrefix, OperationDatapointNameEnum datapointOperation)
    {
        var scopedValidDevices = GetValidAlexaSmartHomeDevices(scope);
        var roomPhonetic = string.IsNullOrEmpty(room) ? string.Empty : ColognePhonetic.Phonetic(room);
        var alternativeRoomPhonetic = string.IsNullOrEmpty(room) ? string.Empty : room.Contains("Zimmer", StringComparison.OrdinalIgnoreCase) ? string.Empty : ColognePhonetic.Phonetic(room + "zimmer");
        var roomPrefixPhonetic = string.Empty;
        if (!string.IsNullOrEmpty(roomPrefix))
        {
            if (roomPrefix.Contains(' '))
            {
                var parts = roomPrefix.Split(' ');
                roomPrefixPhonetic = ColognePhonetic.Phonetic(parts[^1] + " " + room);
            }
            else
            {
                roomPrefixPhonetic = ColognePhonetic.Phonetic(roomPrefix + " " + room);
            }
        }
        var realDevices = scopedValidDevices.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice).ToList();
        // Virtual room group devices are left out of the direct match only; the alternative and
        // prefix lists below query every real device. A null room string is skipped before
        // phonetic encoding.
        var devices = realDevices.Where(rd => !rd.IsVirtualRoomGroupDevice).SelectMany(ashd => ashd.OperatableChannels.Where(oc => oc.Rooms != null && ColognePhonetic.Phonetic(oc.Rooms).Contains(roomPhonetic, StringComparison.OrdinalIgnoreCase))
                                                                                                                           .Where(oc => oc.OperationDatapointIseIds.ContainsKey(datapointOperation))).ToList();
        // The direct-match list is materialised first so this list can exclude its channels.
        List<OperatableChannel> alternativeDevices = !string.IsNullOrEmpty(alternativeRoomPhonetic)
                                                   ? realDevices.SelectMany(ashd => ashd.OperatableChannels.Where(oc => oc.Rooms != null && ColognePhonetic.Phonetic(oc.Rooms).Contains(alternativeRoomPhonetic, StringComparison.OrdinalIgnoreCase))
                                                                                                                                                    .Where(oc => oc.OperationDatapointIseIds.ContainsKey(datapointOperation)))
                                                                                                                                                    .Where(oc => !devices.Contains(oc)).ToList()
                                                   : Enumerable.Empty<OperatableChannel>().ToList();
        List<OperatableChannel> prefixedDevices = !string.IsNullOrEmpty(roomPrefixPhonetic)
                                                ? realDevices.SelectMany(ashd => ashd.OperatableChannels.Where(oc => oc.Rooms != null && ColognePhonetic.Phonetic(oc.Rooms).Contains(roomPrefixPhonetic, StringComparison.OrdinalIgnoreCase))
                                                                                                                                                 .Where(oc => oc.OperationDatapointIseIds.ContainsKey(datapointOperation)))
                                                                                                                                                 .Where(oc => !devices.Contains(oc))
                                                                                                                                                 .Where(oc => !alternativeDevices.Contains(oc)).ToList()
                                                : Enumerable.Empty<OperatableChannel>().ToList();
        // Appending after the direct matches keeps them at the front of the result.
        if (alternativeDevices.Any())
        {
            devices.AddRange(alternativeDevices);
        }
        if (prefixedDevices.Any())
        {
            devices.AddRange(prefixedDevices);
        }
        return devices;
    }
    /// <summary>
    /// Returns the discovered device collection unfiltered, unlike the scope-based lookups above.
    /// </summary>
    public IEnumerable<AlexaSmartHomeDevice> GetAllValidAlexaSmartHomeDevices() => DiscoveredDevices;
    #endregion
    #region Cloud gateway hooks

    /// <summary>
    /// Sends the endpoints as one AddOrUpdateReport event to the given receiver and account. On
    /// success StatusDetails is null, and SentEvents holds the indented JSON of the sent event only
    /// if includeEventsInResult is set; otherwise it is empty.
    /// </summary>
    private async Task<(AlexaEventGatewayStatus Status, string StatusDetails, string[] SentEvents, EventGatewayLog ExposedLog)> ExposeEndpoints(bool collectErrorsOnly,
                                                                                                                                               ICollection<AlexaSmartHomeEndpoint> endpoints,
                                                                                                                                               Guid eventId,
                                                                                                                                               string receiver,
                                                                                                                                               int receiverConnectedAccountId,
                                                                                                                                               bool includeEventsInResult = false)
    {
        var sentEvents = new List<string>();
        try
        {
            var addOrUpdatePayload = new AlexaSmarHomeAddOrUpdatePayload
            {
                Endpoints = endpoints.ToArray(),
                Scope = AlexaEventGateway.GetRequestScope()
            };
            var gatewayEvent = ServiceProvider.NewAlexaGatewayEvent(AlexaEventGatewayEventType.AddOrUpdateReport)
                                              .For(receiver, receiverConnectedAccountId)
                                              .WithPayload(AlexaEventCauseType.AppInteraction, addOrUpdatePayload);
            var result = await AlexaEventGateway.SendEventAsync(collectErrorsOnly, gatewayEvent, addOrUpdatePayload.Scope, true, eventId, endpoints);
            if (result.Status == AlexaEventGatewayStatus.Success && includeEventsInResult)
            {
                sentEvents.Add(JsonConvert.SerializeObject(result.SentEvent, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.Indented
                }));
            }
            // A failure status passes the gateway details and log through unchanged.
            return result.Status != AlexaEventGatewayStatus.Success
                 ? (result.Status, result.StatusDetails, sentEvents.ToArray(), result.ExposedLog)
                 : (AlexaEventGatewayStatus.Success, null, sentEvents.ToArray(), result.ExposedLog);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Unable to expose endpoints to alexa event gateway. The operation failed");
            // The exception message fills the StatusDetails position and no log is returned;
            // SentEvents is empty here because events are only added after a successful send.
            return (AlexaEventGatewayStatus.Error, Status: ex.Message, sentEvents.ToArray(), null);
        }
    }
    #endregion
    #region Devices exposing

    /// <summary>
    /// Selects the devices to expose and maps them to endpoints, reporting through out parameters
    /// the number of valid devices, the number selected and the selected devices themselves. The
    /// status distinguishes no valid devices at all from no device passing the filters.
    /// </summary>
    public List<AlexaSmartHomeEndpoint> GetEndpointsToExpose(string deviceAddress,
                                                             out ExposeDevicesStatus exposeDevicesStatus,
                                                             out int totalDevicesCount,
                                                             out int devicesToExposeCount,
                                                             out List<AlexaSmartHomeDevice> devices,
                                                             params string[] scopes)
    {
        devicesToExposeCount = 0;
        devices = new List<AlexaSmartHomeDevice>();

        // Materialised once, because it is counted, tested and filtered below.
        var validDevices = GetValidAlexaSmartHomeDevices(scopes).ToList();
        totalDevicesCount = validDevices.Count;
        // An empty valid list is reported as ApiNotAccessable, not as Empty, and both out counts
        // stay zero.
        if (!validDevices.Any())
        {
            exposeDevicesStatus = ExposeDevicesStatus.ApiNotAccessable;
            return Enumerable.Empty<AlexaSmartHomeEndpoint>().ToList();
        }
        // Without an address, every exposable, visible device with a friendly name is taken; with
        // one, only devices whose ApplianceId starts with it, ignoring case, so a shorter address
        // can select several channels of one device.
        var devicesToExpose = string.IsNullOrEmpty(deviceAddress) ?
                              validDevices.Where(d => d.ExposeToAlexa && !d.Hide && !string.IsNullOrEmpty(d.FriendlyName)).ToList()
                            : validDevices.Where(sd => !string.IsNullOrEmpty(sd.ApplianceId) && !string.IsNullOrEmpty(sd.FriendlyName) && sd.ExposeToAlexa && !sd.Hide && sd.ApplianceId.StartsWith(deviceAddress, StringComparison.OrdinalIgnoreCase)).ToList();
        // Every selected device except the first is passed on.
        CleanupApplianceIdNames(devicesToExpose.Skip(1));

        // Friendly names starting with either of these two fixed prefixes are dropped after the
        // cleanup call, so they do not appear in the count or the out list.
        devicesToExpose = devicesToExpose.Where(d => !d.FriendlyName.StartsWith("HMRCV50 BidCoSRF ") && !d.FriendlyName.StartsWith("HmIPRCV50 HmIPRCV1 ")).ToList();
        devices = devicesToExpose;
        devicesToExposeCount = devicesToExpose.Count;

        if (!devicesToExpose.Any())
        {
            exposeDevicesStatus = ExposeDevicesStatus.Empty;
            return Enumerable.Empty<AlexaSmartHomeEndpoint>().ToList();
        }

        exposeDevicesStatus = ExposeDevicesStatus.Success;
        // ToEndpoint can yield null for a device; such devices are dropped, so the returned list
        // can be shorter than devicesToExposeCount.
        return devicesToExpose.Select(dte => dte.ToEndpoint(Logger)).Where(e => e is not null).ToList();
    }

    #endregion
    #endregion
}
