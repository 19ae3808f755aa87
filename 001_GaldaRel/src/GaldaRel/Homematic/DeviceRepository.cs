/*
 * Builds a Homematic device repository through a fluent call chain. Call ForGateway first (it sets
 * the logger), then WithRpcDeviceList, then WithStreams, then Configure, then CreateDevices.
 * WithStreams pulls the device, state, room, function, program, system variable and Hue lists from
 * the configuration streams, records a failure for each list that failed to load and for each
 * device interface that was not discovered, and merges the RPC device list into the stream device
 * list. The resulting IsValidConfiguration flag gates both Configure and CreateDevices. The ISE-id
 * dictionaries hold the created objects for lookups such as GetDatapoint and IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using GaldaRel.PhilipsHue;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaRel.Homematic
{
    [AutoRegisterTransient(typeof(IDeviceRepository))]
    public partial class DeviceRepository : IDeviceRepository
    {
        #region public

        /// <summary>
        /// Reports whether the created object graph is usable. It is false when any of the three
        /// ISE-id lookups is empty. Otherwise it is true as soon as one datapoint or one channel is
        /// not flagged InvalidObject. For example, 3 devices, 5 channels and 10 datapoints that are
        /// all flagged invalid give false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // All three lookups must hold entries; a repository whose CreateDevices never ran,
                // or produced nothing, is invalid here before any per-object flag is checked.
                if (_datapointsByIseId.Count == 0
                    || _channelsByIseId.Count == 0
                    || _devicesByIseId.Count == 0)
                {
                    return false;
                }
                // A single usable datapoint is enough to treat the repository as valid.
                if (_datapointsByIseId.Any(dpkvp => !dpkvp.Value.InvalidObject))
                {
                    return true;
                }
                // Otherwise a single usable channel also makes the repository valid; only when
                // every channel and every datapoint is flagged invalid does it fall through to
                // false.
                if (_channelsByIseId.Any(dpkvp => !dpkvp.Value.InvalidObject) || _datapointsByIseId.Any(dpkvp => !dpkvp.Value.InvalidObject))
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Created empty in the constructor, so it is never null. GetIgnoredDeviceChannels hands
        /// out this same list rather than a copy.
        /// </summary>
        private List<IgnoredDeviceChannel> IgnoredDeviceChannels { get; }

        private RoomList Roomlist { get; set; }
        private ProgramList ProgramList { get; set; }
        private SysvarList SysvarList { get; set; }
        private HueConfiguration HueConfiguration { get; set; }
        /// <summary>
        /// Stored by Configure even when the configuration is invalid and the cleanup steps are
        /// skipped.
        /// </summary>
        public HConnectClientConfiguration ClientConfiguration { get; private set; }

        private ILogger Logger { get; set; }
        /// <summary>
        /// Exposes the logger taken from the gateway. It stays null until ForGateway has been
        /// called.
        /// </summary>
        public ILogger RepositoryLogger => Logger;

        /// <summary>
        /// Set only by WithStreams. Configure and CreateDevices return early while it is false, so
        /// nothing is cleaned up or created for an incomplete configuration.
        /// </summary>
        private bool IsValidConfiguration { get; set; }

        #endregion

        /// <summary>
        /// Only the service provider is required here; gateway, lists and logger are supplied later
        /// through the fluent methods.
        /// </summary>
        public DeviceRepository(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.IgnoredDeviceChannels = new List<IgnoredDeviceChannel>();
        }

        private IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Holds the merged result of UpdateDeviceListFromRpc. It is assigned only when every
        /// stream loaded and no failure was recorded.
        /// </summary>
        private DeviceList Devicelist { get; set; }
        private ICcuGateway Gateway { get; set; }
        private StateList Statelist { get; set; }
        private FunctionList Functionlist { get; set; }
        /// <summary>
        /// Must be set through WithRpcDeviceList before WithStreams runs, because WithStreams
        /// treats a null RPC list as an invalid configuration.
        /// </summary>
        private DeviceList RpcDevicelist { get; set; }

        private readonly List<Device> _devices = new List<Device>();
        /// <summary>
        /// The three dictionaries are keyed by ISE id and read by IsValid and GetDatapoint.
        /// </summary>
        private readonly Dictionary<int, Device> _devicesByIseId = new Dictionary<int, Device>();
        private readonly Dictionary<int, Channel> _channelsByIseId = new Dictionary<int, Channel>();
        private readonly Dictionary<int, Datapoint> _datapointsByIseId = new Dictionary<int, Datapoint>();
        /// <summary>
        /// Accumulates across calls and is never cleared here. One entry, from any list or
        /// interface, is enough to make WithStreams mark the configuration invalid.
        /// </summary>
        public List<DeviceConfigStreamFailure> DeviceStreamFailures { get; } = new List<DeviceConfigStreamFailure>();

        /// <summary>
        /// Replaces the logger with the gateway's logger. WithStreams and CreateDevices log through
        /// it, so this must run first.
        /// </summary>
        public IDeviceRepository ForGateway(ICcuGateway gateway)
        {
            Gateway = gateway;
            Logger = Gateway.Logger;
            return this;
        }

        public IDeviceRepository WithRpcDeviceList(DeviceList rpcDevicelist)
        {
            RpcDevicelist = rpcDevicelist;
            return this;
        }

        /// <summary>
        /// The xmlApiOnly flag picks which device stream type is read. The discovered-interface map
        /// is compared with the interfaces the devices actually use. The undiscovered map supplies
        /// extra text for the failure messages. Returns this so calls can be chained.
        /// </summary>
        public DeviceRepository WithStreams(DeviceConfigStreams streams, Dictionary<XmlRpc.BidCosInterface, string> discoveredBidCosInterfaces, Dictionary<XmlRpc.BidCosInterface, string> unDiscoveredBidCosInterfaces, bool xmlApiOnly)
        {
            var devicelist = streams.GetConfiguration<DeviceList>(xmlApiOnly ? DeviceConfigTypeEnum.HomematicApiDevice : DeviceConfigTypeEnum.HomematicDevice, out var deviceFailed);
            if (deviceFailed != null)
            {
                DeviceStreamFailures.Add(deviceFailed);
            }

            // The interface cross-check runs only when both a discovery result and a device list
            // exist. A null discovery map skips it entirely, so no interface failures are
            // recorded.
            if (discoveredBidCosInterfaces != null && devicelist != null)
            {
                // Each interface is checked once, however many devices use it.
                var supportedInterfaces = devicelist.Devices.Select(d => d.Interface).Distinct().ToList();
                foreach (var supportedInterface in supportedInterfaces)
                {
                    // Upper-casing makes the match case-insensitive; for example "HmIP-RF" is
                    // handled by the "HMIP-RF" case.
                    switch (supportedInterface.ToUpper())
                    {
                        case "BIDCOS-RF":
                        {
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.BidCosRf))
                            {
                                break;
                            }
                            // The devices on the missing interface are serialized compactly, with
                            // null members left out, so the failure entry shows which devices are
                            // affected.
                            var bobMissingJson = JsonConvert.SerializeObject(
                                devicelist.Devices.Where(d => d.Interface.ToUpper() == "BIDCOS-RF"),
                                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None});
                            // Any text already known for the undiscovered interface is prefixed
                            // with ">>" as separator; for example "timeout" and "[{...}]" become
                            // "timeout>>[{...}]". Without prior text only the JSON is used.
                            unDiscoveredBidCosInterfaces.TryGetValue(XmlRpc.BidCosInterface.BidCosRf, out var bobMissingMessage);
                            if (bobMissingMessage != null)
                            {
                                bobMissingMessage = $"{bobMissingMessage}>>{bobMissingJson}";
                            }
                            else
                            {
                                bobMissingMessage = bobMissingJson;
                            }

                            // The Rega device stream configuration only supplies URL, endpoint and
                            // method for the failure record. When it is absent, empty strings and
                            // HttpClientMethodEnum.Unknown are used instead.
                            streams.DeviceConfigurations.TryGetValue(DeviceConfigTypeEnum.HomematicRegaDevice, out var bidCosRfConfig);
                            DeviceStreamFailures.Add(DeviceConfigStreamFailure.CreateIfFailed(true, DeviceConfigApiStateEnum.BidCosRfInterfaceNotDiscovered, bidCosRfConfig?.ConfigStreamBaseUrl ?? "", bidCosRfConfig?.ConfigStreamEndpoint ?? "", $"Device configuration stream type '{bidCosRfConfig?.DeviceConfigStreamType}' is not supported", bidCosRfConfig?.ConfigStreamEndpointMethod ?? HttpClientMethodEnum.Unknown).WithMissingStreamResult(bobMissingMessage));

                            break;
                        }

                        case "HVL":
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.Hvl))
                            {
                                break;
                            }
                            break;

                        case "BIDCOS-WIRED":
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.BidCosWired))
                            {
                                break;
                            }

                            var bobWiredDevices = devicelist.Devices.Where(d => d.Interface.ToUpper() == "BIDCOS-WIRED").ToList();
                            // A wired interface with exactly one device that has exactly 51
                            // channels is not reported as a failure, even though the interface was
                            // not discovered.
                            if (bobWiredDevices.Count == 1 && bobWiredDevices[0].Channels.Count == 51)
                            {
                                break;
                            }

                            var bwMissingJson = JsonConvert.SerializeObject(
                                devicelist.Devices.Where(d => d.Interface.ToUpper() == "BIDCOS-WIRED"),
                                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None});
                            unDiscoveredBidCosInterfaces.TryGetValue(XmlRpc.BidCosInterface.BidCosWired, out var bwMissingMessage);
                            if (bwMissingMessage != null)
                            {
                                bwMissingMessage = $"{bwMissingMessage}>>{bwMissingJson}";
                            }
                            else
                            {
                                bwMissingMessage = bwMissingJson;
                            }

                            streams.DeviceConfigurations.TryGetValue(DeviceConfigTypeEnum.HomematicRegaDevice, out var bidCosWiredConfig);
                            DeviceStreamFailures.Add(DeviceConfigStreamFailure.CreateIfFailed(true, DeviceConfigApiStateEnum.BidCosWiredInterfaceNotDiscovered, bidCosWiredConfig?.ConfigStreamBaseUrl ?? "", bidCosWiredConfig?.ConfigStreamEndpoint ?? "", $"Device configuration stream type '{bidCosWiredConfig?.DeviceConfigStreamType}' is not supported", bidCosWiredConfig?.ConfigStreamEndpointMethod ?? HttpClientMethodEnum.Unknown).WithMissingStreamResult(bwMissingMessage));

                            break;

                        case "HMIP-RF":
                        {
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.HmIp))
                            {
                                break;
                            }
                            // Same pattern as the other interface cases: serialize the affected
                            // devices, join them with any known message, and record an
                            // interface-specific failure state.
                            var hmIpWithoutValuesJson = JsonConvert.SerializeObject(
                                devicelist.Devices.Where(d => d.Interface.ToUpper() == "HMIP-RF"),
                                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None});
                            unDiscoveredBidCosInterfaces.TryGetValue(XmlRpc.BidCosInterface.HmIp, out var hmIpWithoutValuesMessage);
                            if (hmIpWithoutValuesMessage != null)
                            {
                                hmIpWithoutValuesMessage = $"{hmIpWithoutValuesMessage}>>{hmIpWithoutValuesJson}";
                            }
                            else
                            {
                                hmIpWithoutValuesMessage = hmIpWithoutValuesJson;
                            }

                            streams.DeviceConfigurations.TryGetValue(DeviceConfigTypeEnum.HomematicRegaDevice, out var hmIpConfig);
                            DeviceStreamFailures.Add(DeviceConfigStreamFailure.CreateIfFailed(true, DeviceConfigApiStateEnum.HmIpInterfaceNotDiscovered, hmIpConfig?.ConfigStreamBaseUrl ?? "", hmIpConfig?.ConfigStreamEndpoint ?? "", $"Device configuration stream type '{hmIpConfig?.DeviceConfigStreamType}' is not supported", hmIpConfig?.ConfigStreamEndpointMethod ?? HttpClientMethodEnum.Unknown).WithMissingStreamResult(hmIpWithoutValuesMessage));

                            break;
                        }
                        case "VIRTUALDEVICES":
                        {
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.VirtualDevices))
                            {
                                break;
                            }
                            var virtualDevicesMissingJson = JsonConvert.SerializeObject(
                                devicelist.Devices.Where(d => d.Interface.ToUpper() == "VIRTUALDEVICES"),
                                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None});
                            unDiscoveredBidCosInterfaces.TryGetValue(XmlRpc.BidCosInterface.VirtualDevices, out var virtualDevicesMissingMessage);
                            if (virtualDevicesMissingMessage != null)
                            {
                                virtualDevicesMissingMessage = $"{virtualDevicesMissingMessage}>>{virtualDevicesMissingJson}";
                            }
                            else
                            {
                                virtualDevicesMissingMessage = virtualDevicesMissingJson;
                            }

                            streams.DeviceConfigurations.TryGetValue(DeviceConfigTypeEnum.HomematicRegaDevice, out var virtualDeviceConfig);
                            DeviceStreamFailures.Add(DeviceConfigStreamFailure.CreateIfFailed(true, DeviceConfigApiStateEnum.VirtualDevicesInterfaceNotDiscovered, virtualDeviceConfig?.ConfigStreamBaseUrl ?? "", virtualDeviceConfig?.ConfigStreamEndpoint ?? "", $"Device configuration stream type '{virtualDeviceConfig?.DeviceConfigStreamType}' is not supported", virtualDeviceConfig?.ConfigStreamEndpointMethod ?? HttpClientMethodEnum.Unknown).WithMissingStreamResult(virtualDevicesMissingMessage));

                            break;
                        }

                        case "CUXD":
                            if (discoveredBidCosInterfaces.ContainsKey(XmlRpc.BidCosInterface.CuxD))
                            {
                                break;
                            }
                            var cuxdMissingJson = JsonConvert.SerializeObject(
                                devicelist.Devices.Where(d => d.Interface.ToUpper() == "CUXD"),
                                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None});
                            unDiscoveredBidCosInterfaces.TryGetValue(XmlRpc.BidCosInterface.CuxD, out var cuxdMissingMessage);
                            if (cuxdMissingMessage != null)
                            {
                                cuxdMissingMessage = $"{cuxdMissingMessage}>>{cuxdMissingJson}";
                            }
                            else
                            {
                                cuxdMissingMessage = cuxdMissingJson;
                            }

                            streams.DeviceConfigurations.TryGetValue(DeviceConfigTypeEnum.HomematicRegaDevice, out var cuxdConfig);
                            DeviceStreamFailures.Add(DeviceConfigStreamFailure.CreateIfFailed(true, DeviceConfigApiStateEnum.CuxdInterfaceNotDiscovered, cuxdConfig?.ConfigStreamBaseUrl ?? "", cuxdConfig?.ConfigStreamEndpoint ?? "", $"Device configuration stream type '{cuxdConfig?.DeviceConfigStreamType}' is not supported", cuxdConfig?.ConfigStreamEndpointMethod ?? HttpClientMethodEnum.Unknown).WithMissingStreamResult(cuxdMissingMessage));

                            break;

                        // Any other interface name is not checked and produces no failure.
                        default:
                            continue;
                    }
                }
            }
            // Each remaining list is loaded independently. A failed load adds a failure tagged
            // with the list name, so one call can collect several failures.
            Statelist = streams.GetConfiguration<StateList>(DeviceConfigTypeEnum.HomematicStateDevice, out var statesFailed);
            if (statesFailed != null)
            {
                DeviceStreamFailures.Add(statesFailed.WithMissingStreamResult("STATELIST"));
            }

            Roomlist = streams.GetConfiguration<RoomList>(DeviceConfigTypeEnum.HomematicRoom, out var roomsFailed);
            if (roomsFailed != null)
            {
                DeviceStreamFailures.Add(roomsFailed.WithMissingStreamResult("ROOMLIST"));
            }

            Functionlist = streams.GetConfiguration<FunctionList>(DeviceConfigTypeEnum.HomematicTrade, out var tradesFailed);
            if (tradesFailed != null)
            {
                DeviceStreamFailures.Add(tradesFailed.WithMissingStreamResult("FUNCTIONLIST"));
            }

            ProgramList = streams.GetConfiguration<ProgramList>(DeviceConfigTypeEnum.HomematicProgram, out var programsFailed);
            if (programsFailed != null)
            {
                DeviceStreamFailures.Add(programsFailed.WithMissingStreamResult("PROGRAMLIST"));
            }

            SysvarList = streams.GetConfiguration<SysvarList>(DeviceConfigTypeEnum.HomematicVariable, out var sysVarFailed);
            if (sysVarFailed != null)
            {
                DeviceStreamFailures.Add(sysVarFailed.WithMissingStreamResult("SYSVARLIST"));
            }

            HueConfiguration = streams.GetConfiguration<HueConfiguration>(DeviceConfigTypeEnum.HueConfiguration, out var hueFailed);
            if (hueFailed != null)
            {
                DeviceStreamFailures.Add(hueFailed.WithMissingStreamResult("HUE"));
            }

            // A missing device list, a missing RPC list or any recorded failure stops processing
            // before the merge. The optional lists loaded above stay assigned, but
            // IsValidConfiguration is false.
            if (devicelist == null || RpcDevicelist == null || DeviceStreamFailures.Any())
            {
                IsValidConfiguration = false;
                return this;
            }

            // The merged list replaces the stream device list. If the merge returns null, the
            // check below marks the configuration invalid.
            Devicelist = UpdateDeviceListFromRpc(RpcDevicelist, devicelist, Logger);

            // Valid only when the merge produced a list and all six other lists loaded as
            // non-null.
            IsValidConfiguration = Devicelist != null
                                   && Statelist != null
                                   && Roomlist != null
                                   && Functionlist != null
                                   && ProgramList != null
                                   && SysvarList != null
                                   && HueConfiguration != null;
            return this;
        }

        /// <summary>
        /// Stores the client configuration first, then normalizes room names before trade names.
        /// The cleanup runs only for a valid configuration.
        /// </summary>
        public DeviceRepository Configure(HConnectClientConfiguration configuration)
        {
            ClientConfiguration = configuration;

            if (!IsValidConfiguration)
            {
                return this;
            }

            CleanupRoomNames();
            CleanupTradeNames();

            return this;
        }

        /// <summary>
        /// Creates Hue devices first, then devices from the merged device list, then devices from
        /// the state list. After that the device type of virtual heater devices is updated. For an
        /// invalid configuration it returns this without creating anything.
        /// </summary>
        public IDeviceRepository CreateDevices()
        {
            if (!IsValidConfiguration)
            {
                return this;
            }

            try
            {
                CreateHueDevices();

                CreateDevicelistDevices();
                CreateStatelistDevices();

                UpdateDeviceTypeForVirtualHeaterDevices();

                return this;
            }
            catch (Exception propertyException)
            {
                // Any exception from the creation steps is logged with the gateway logger and
                // turns the result into null. Callers must check for null before chaining further
                // calls.
                Logger.LogError(propertyException, "Could not create devices for DeviceRepository");
                return null;
            }
        }

        /// <summary>
        /// Returns the live internal list, not a snapshot.
        /// </summary>
        public IEnumerable<IgnoredDeviceChannel> GetIgnoredDeviceChannels()
        {
            return this.IgnoredDeviceChannels;
        }

        public ProgramList GetProgramList()
        {
            return this.ProgramList;
        }

        public SysvarList GetSysvarList()
        {
            return this.SysvarList;
        }

        public RoomList GetRoomList()
        {
            return this.Roomlist;
        }

        /// <summary>
        /// Looks the ISE id up in the datapoint dictionary filled during creation. An unknown id,
        /// or a call before CreateDevices, yields null instead of throwing.
        /// </summary>
        public Datapoint GetDatapoint(int iseId)
        {
            if (_datapointsByIseId.ContainsKey(iseId))
            {
                return _datapointsByIseId[iseId];
            }
            return null;
        }
    }
}
