/*
 * Describes a Homematic on/off switch for the Alexa smart-home mapping, as an attribute placed on
 * fields. Fixed flags and strings say it can be turned on, off and queried, but has no levels,
 * temperatures or colors, and it presents itself as a smart plug. Channel selection keys on the
 * channel type. IsWired widens it to climate-control channels and, for operatable channels, also
 * to digital inputs. GetOperatableChannels turns each qualifying channel into an OperatableChannel
 * whose datapoint ids map the on, off and state operations, plus energy readings, a low-battery id
 * and custom commands. GetReportPropertiesOnAction and the private DeviceChannelIseId supply the
 * Alexa powerState for actions and state queries.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Schalter
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SwitchAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Gibt an, ob der Schalter mit der Verkabelung der Homematic verbunden ist.
        /// </summary>
        public bool IsWired { get; set; }

        /// <inheritdoc />
        public override bool HandlesMultipleChannels => false;

        /// <inheritdoc />
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        /// <inheritdoc />
        public override bool CanQueryValue => true;

        /// <inheritdoc />
        public override bool CanTurnOn => true;

        /// <inheritdoc />
        public override bool CanTurnOff => true;

        /// <inheritdoc />
        public override bool CanTurnOnWithLevel => false;

        /// <inheritdoc />
        public override bool CanIncrementLevel => false;

        /// <inheritdoc />
        public override bool CanDecrementLevel => false;

        /// <inheritdoc />
        public override bool CanSetTemperature => false;

        /// <inheritdoc />
        public override bool CanIncrementTemperature => false;

        /// <inheritdoc />
        public override bool CanDecrementTemperature => false;

        /// <inheritdoc />
        public override bool CanBoostTemperature => false;

        /// <inheritdoc />
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.None;

        /// <inheritdoc />
        public override string TurnOnValue => "true";

        /// <inheritdoc />
        public override string AutoModeValue => string.Empty;

        /// <inheritdoc />
        public override string ManuModeValue => string.Empty;

        /// <inheritdoc />
        public override string TurnOffValue => "false";

        /// <inheritdoc />
        public override string TurnOnWithLevelValue => string.Empty;

        /// <inheritdoc />
        public override string SetTargetTemperatureValue => string.Empty;

        /// <inheritdoc />
        public override string SetPercentageValue => string.Empty;

        /// <inheritdoc />
        public override string QueryOffStateValue => "false";

        /// <inheritdoc />
        public override string SetColorTemperatureValue => "{0}";

        /// <inheritdoc />
        public override string SetColorValue => "{0}";

        /// <inheritdoc />
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();

        /// <inheritdoc />
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // Every branch returns zero, so the lower bound is 0 for any request, including values
            // not listed in the switch.
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return default;
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return default;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return default;
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return default;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return default;
                default:
                    return default;
            }
        }

        /// <inheritdoc />
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // Yields 1 for the on/off, proactive-report, state-query, channel, target-temperature
            // and percentage requests, so together with MinimumValue these get a 0–1 range. Color
            // requests and any other value give 0.
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return 1;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 1;
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return default;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return default;
                default:
                    return default;
            }
        }

        /// <inheritdoc />
        public override string Name => "Schalter";

        /// <inheritdoc />
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories =>
            new List<AlexaSmartHomeDeviceDisplayCategory>()
            {
                AlexaSmartHomeDeviceDisplayCategory.SmartPlug
            };

        /// <inheritdoc />
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>()
        {
            AlexaSmartHomeApplianceCategory.SmartPlug
        };

        /// <summary>
        /// Finds the id of the datapoint holding the switch state, or 0 when none exists. It uses
        /// the same channel filter as GetValidChannels, so digital-input channels are never
        /// consulted here, even when IsWired is set.
        /// </summary>
        private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            // Channels are walked in their given order, so a wired device can return a
            // climate-control channel's datapoint if that channel comes before the switch channel.
            var maybe_iseIds = deviceChannels
                                .Where(dc => dc.Type == DeviceChannelTypeEnum.Switch || (IsWired && dc.Type == DeviceChannelTypeEnum.ClimateControl))
                                .ToList()
                                .Select(dc =>
                                {
                                    // Only the first datapoint of the requested type counts for
                                    // each channel. A channel without one yields null rather than
                                    // being dropped, and the next step skips it.
                                    var dp = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                                    return dp?.IseId;
                                });
            // Takes the first non-null id. For example, channels yielding [null, 1234, 5678] give
            // 1234, while an empty channel list or all-null results give 0.
            var result = maybe_iseIds.FirstOrDefault(iseId => iseId != null) ?? 0;
            return result;
        }

        /// <inheritdoc />
        public override List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            // Starts from the default capability list and adds the PowerController interface,
            // which is the interface that carries the powerState property reported by
            // GetReportPropertiesOnAction.
            return CapabilityFactory.DefaultCapabilities()
                .Include(CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, (IAlexaControllerConfiguration)null, true, true, new AlexaInterfaceCapabilityName[] { default }));
        }
        
        /// <inheritdoc />
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            // Requests not handled in the switch below leave the list empty, so callers get no
            // report properties for them.
            var result = new List<ReportProperty>();
            var deviceActionRequest = deviceAction.DeviceActionRequest;
            switch (deviceActionRequest)
            {
                // For turn on and turn off the outcome follows from the command itself, so a
                // constant "ON" or "OFF" is reported without reading any datapoint.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    result.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(string), typeof(string)));
                    break;
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    result.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(string), typeof(string)));
                    break;
                // Proactive reports and state queries instead point at the state datapoint id. The
                // raw value is typed as bool, and the converter maps true to "ON" and false to
                // "OFF". When no state datapoint exists, the id passed is 0.
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                    result.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.State), typeof(string), typeof(bool), o => (bool)o ? "ON" : "OFF"));
                    break;
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    result.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.State), typeof(string), typeof(bool), o => (bool)o ? "ON" : "OFF"));
                    break;
            }
            return result;
        }

        /// <inheritdoc />
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Only switch channels qualify, plus climate-control channels when IsWired is set.
            // Digital inputs are not included here, unlike in GetOperatableChannels.
            return deviceChannels
                .Where(dc => dc.Type == DeviceChannelTypeEnum.Switch || (IsWired && dc.Type == DeviceChannelTypeEnum.ClimateControl))
                .ToList();
        }

        /// <inheritdoc />
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Filled in channel order, and each qualifying channel contributes at most one entry.
            var operatableChannels = new List<OperatableChannel>();
            // These measurement datapoint types are attached as extra query operations to each
            // operatable channel.
            var queryValueDatapointTypes = new List<DeviceChannelDatapointType> { DeviceChannelDatapointType.EnergyCounter, DeviceChannelDatapointType.Power, DeviceChannelDatapointType.Current, DeviceChannelDatapointType.Voltage, DeviceChannelDatapointType.Frequency };
            // The low-battery datapoint is searched across all channels of the device, not per
            // channel. An IseId of 0 is treated the same as no datapoint at all.
            var lowBatDataPoint = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            var lowBatIseId = lowBatDataPoint?.IseId ?? 0;
            // Wired devices additionally accept climate-control and digital-input channels.
            // Channels are processed in list order, which decides which one receives the
            // low-battery id below.
            deviceChannels
                .Where(dc => dc.Type == DeviceChannelTypeEnum.Switch || (IsWired && (dc.Type == DeviceChannelTypeEnum.ClimateControl || dc.Type == DeviceChannelTypeEnum.DigitalInput)))
                .ToList()
                .ForEach(dc =>
                {
                    // All three lookups take the channel's first State datapoint, so the same id
                    // serves on, off and state query. A channel without a State datapoint is
                    // skipped entirely and produces no entry.
                    var dpOn = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.State);
                    var dpOff = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.State);
                    var dpGetState = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.State);
                    if (dpOn is null ||
                        dpOff is null ||
                        dpGetState is null)
                        return;
                    // ApplianceId falls back to an empty string when the channel has no address.
                    // Digital-input channels get no actions and only a state-query mapping, so
                    // they can be read but not switched. Every other channel maps turnOn, turnOff
                    // and queryOnOffState to its state datapoint.
                    var operatableChannel = new OperatableChannel
                    {
                        IgnoreChannel = dc.IgnoreChannel,
                        ChannelIseId = dc.IseId,
                        Device = dc.Device,
                        ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                        FriendlyName = dc.Name,
                        FriendlyDescription = $"Gerät: {dc.Name}",
                        Actions = dc.Type == DeviceChannelTypeEnum.DigitalInput ? new() : new()
                        { 
                            OperationDatapointNameEnum.turnOn,
                            OperationDatapointNameEnum.turnOff,
                        },
                        OperationDatapointIseIds = dc.Type == DeviceChannelTypeEnum.DigitalInput ?
                            new()
                            {
                                { OperationDatapointNameEnum.queryOnOffState, dpGetState.IseId}
                            } : new()
                            {
                                { OperationDatapointNameEnum.turnOn, dpOn.IseId },
                                { OperationDatapointNameEnum.turnOff, dpOff.IseId },
                                { OperationDatapointNameEnum.queryOnOffState, dpGetState.IseId}
                            },
                        Scopes = dc.Scopes,
                        Rooms = dc.Rooms,
                        Trades = dc.Trades,
                        CustomCommandSequences = dc.CustomCommandSequences,
                    };
                    // Every operatable channel scans all climate-control channels of the whole
                    // device, not just its own channel, so each one receives the same measurement
                    // ids.
                    var queryValueDeviceChannels = deviceChannels
                        .Where(qvdc => qvdc.Type == DeviceChannelTypeEnum.ClimateControl && qvdc.Datapoints.Any(qvdcdp => queryValueDatapointTypes.Contains(qvdcdp.Type)));
                    foreach (var qvdc in queryValueDeviceChannels)
                    {
                        var queryValueDatapoints = qvdc.Datapoints.Where(qvdcdp => queryValueDatapointTypes.Contains(qvdcdp.Type));
                        // TryAdd keeps the first id per operation. For example, if two
                        // climate-control channels both carry a Power datapoint, the one earlier
                        // in the list wins and the later one is ignored.
                        foreach (var queryValueDatapoint in queryValueDatapoints)
                            switch (queryValueDatapoint.Type)
                            {
                                case DeviceChannelDatapointType.EnergyCounter:
                                    operatableChannel.OperationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryEnergyCounter, queryValueDatapoint.IseId);
                                    break;
                                case DeviceChannelDatapointType.Power:
                                    operatableChannel.OperationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryPower, queryValueDatapoint.IseId);
                                    break;
                                case DeviceChannelDatapointType.Current:
                                    operatableChannel.OperationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryCurrent, queryValueDatapoint.IseId);
                                    break;
                                case DeviceChannelDatapointType.Voltage:
                                    operatableChannel.OperationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryVoltage, queryValueDatapoint.IseId);
                                    break;
                                case DeviceChannelDatapointType.Frequency:
                                    operatableChannel.OperationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryFrequency, queryValueDatapoint.IseId);
                                    break;
                            }
                    }

                    // The low-battery id is added only to the first channel that reaches this
                    // point. It is then set to zero through the captured variable, so later
                    // channels in the ForEach do not receive it.
                    if (lowBatIseId != 0)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                        lowBatIseId = 0;
                    }
                    // Each custom command sequence makes its original command available as an
                    // action, adding it to the list only once even if several sequences share it.
                    foreach (var ccs in operatableChannel.CustomCommandSequences)
                    {
                        var actions = operatableChannel.Actions;
                        if (!actions.Contains(ccs.OriginalCommand))
                        {
                            actions.Add(ccs.OriginalCommand);
                        }
                        // Because this runs after the fixed mappings, TryAdd leaves an existing
                        // entry in place. For example, a custom turnOn keeps the state datapoint
                        // id, and only commands with no mapping yet get -1.
                        operatableChannel.OperationDatapointIseIds.TryAdd(ccs.OriginalCommand, -1); // -1 shall generate an error condition, when the command is called but does not fit to le device.
                    }
                    operatableChannels.Add(operatableChannel);
                });
            // Channels skipped for lacking a State datapoint are absent, so the result can be
            // shorter than the filtered channel list, or empty.
            return operatableChannels;
        }

        /// <inheritdoc />
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction) => Enumerable.Empty<(HomematicDeviceActionEnum deviceAction, HomematicDeviceActionValueType valueType)>();

        /// <inheritdoc />
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => valueToFormat;
    }
}
