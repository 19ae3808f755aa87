/*
 * Describes a query-only alarm device whose channels expose an alarm state, a test-result error
 * and, on non-IP devices, a chamber error. IsHomematicIp chooses which datapoint types are read.
 * Every ClimateControl channel becomes one OperatableChannel, and each datapoint found there adds
 * both a lookup entry and a query action. The device's first low-battery datapoint is attached to
 * the first channel only. Capabilities come from CapabilityFactory, while report properties and
 * additional actions stay empty.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using System.ComponentModel.DataAnnotations;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Property to identify SmokeSensor devices
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SmokeSensorAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Gets or sets if this is a homematic ip device
        /// </summary>
        public bool IsHomematicIp { get; set; }

        public override bool HandlesMultipleChannels => false;

        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        public override bool CanQueryValue => true;

        public override bool CanTurnOn => false;

        public override bool CanTurnOff => false;

        public override bool CanTurnOnWithLevel => false;

        public override bool CanIncrementLevel => false;

        public override bool CanDecrementLevel => false;

        public override bool CanSetTemperature => false;

        public override bool CanIncrementTemperature => false;

        public override bool CanDecrementTemperature => false;

        public override bool CanBoostTemperature => false;

        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.None;

        /// <summary>
        /// These values are fixed strings and, unlike the datapoint selection below, do not vary
        /// with IsHomematicIp.
        /// </summary>
        public override string TurnOnValue => "true";

        public override string AutoModeValue => string.Empty;

        public override string ManuModeValue => string.Empty;

        public override string TurnOffValue => "false";

        public override string TurnOnWithLevelValue => string.Empty;

        public override string SetTargetTemperatureValue => string.Empty;

        public override string SetPercentageValue => string.Empty;

        public override string SetColorTemperatureValue => "{0}";

        public override string SetColorValue => "{0}";

        /// <summary>
        /// Off state is "false" regardless of IsHomematicIp.
        /// </summary>
        public override string QueryOffStateValue => "false";

        public override string Name => "Schalter";

        /// <summary>
        /// Each access builds a new list, so changes made by a caller are not seen by other
        /// callers.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>() { AlexaSmartHomeDeviceDisplayCategory.Other };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>();

        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <inheritdoc/>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // Zero is returned for every request type, including unlisted ones.
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return 0M;

                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return 0M;

                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 0M;

                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return 0M;

                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 0M;

                default:
                    return 0M;
            }
        }

        /// <inheritdoc/>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // On/off, temperature, report, query, channel-change and percentage requests are
            // capped at 1. Colour requests and the default branch return 0.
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
                    return 1M;

                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 1M;

                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return 0M;

                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 0M;

                default:
                    return 0M;
            }
        }

        /// <summary>
        /// The channel argument is not consulted; the result is whatever
        /// CapabilityFactory.DefaultCapabilities returns.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            return CapabilityFactory.DefaultCapabilities();
        }

        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, String eventBase)
        {
            var reportProperties = new List<ReportProperty>();

            return reportProperties;
        }

        /// <summary>
        /// This uses the same single-type filter as GetOperatableChannels, so both methods see the
        /// same channels.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            var channels = deviceChannels
                    .Where(dc => {
                        return dc.Type == DeviceChannelTypeEnum.ClimateControl;
                    })
                    .ToList();

            return channels;
        }

        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            var operatableChannels = new List<OperatableChannel>();
            // The low-battery search covers every channel's datapoints, not only ClimateControl
            // ones, and keeps the first match.
            var lowBat = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            // A value of 0 stands for "not found" in the check below.
            var lowBatIseId = lowBat?.IseId ?? 0;

            deviceChannels
                .Where(dc => {
                    return dc.Type == DeviceChannelTypeEnum.ClimateControl;
                })
                .ToList()
                .ForEach(dc => {
                    // IP devices report test failures through SmokeDetectorTestResult; others use
                    // ErrorAlarmTest.
                    var probeError = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SmokeDetectorTestResult) : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ErrorAlarmTest);
                    // IP devices never get a chamber-error datapoint, so the
                    // querySmokeChamberError branch below is skipped for them.
                    var internalSmokeChamberError = IsHomematicIp ? null : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ErrorSmokeChamber);
                    // The alarm state comes from SmokeDetectorAlarmStatus on IP devices and from
                    // the plain State datapoint otherwise.
                    var smokeState = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SmokeDetectorAlarmStatus) : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.State);

                    // The channel starts with only queryValues and an empty id map. It is added to
                    // the result even when none of the three datapoints exists, leaving just
                    // queryValues and possibly queryLowbat.
                    var operatableChannel = new OperatableChannel()
                    {
                        IgnoreChannel = dc.IgnoreChannel,
                        ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                        ChannelIseId = dc.IseId,
                        Device = dc.Device,
                        FriendlyName = dc.Name,
                        FriendlyDescription = $"Gerät: {dc.Name}",
                        Actions = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.queryValues },
                        OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>(),
                        Scopes = dc.Scopes,
                        Rooms = dc.Rooms,
                        Trades = dc.Trades,
                        CustomCommandSequences = dc.CustomCommandSequences,
                    };

                    // Each found datapoint is registered twice: its id goes into the map under a
                    // key, and the same key is added as an action. Because each key is added at
                    // most once to a fresh dictionary, Dictionary.Add cannot hit a duplicate key
                    // here.
                    if (probeError != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryAlarmTestError, probeError.IseId);
                        operatableChannel.Actions.Add(OperationDatapointNameEnum.queryAlarmTestError);
                    }

                    if (internalSmokeChamberError != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.querySmokeChamberError, internalSmokeChamberError.IseId);
                        operatableChannel.Actions.Add(OperationDatapointNameEnum.querySmokeChamberError);
                    }

                    if (smokeState != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.querySmokeState, smokeState.IseId);
                        operatableChannel.Actions.Add(OperationDatapointNameEnum.querySmokeState);
                    }

                    // Only the first ClimateControl channel receives queryLowbat; clearing the id
                    // stops later channels from repeating it. For example, with two ClimateControl
                    // channels and a LowBattery datapoint anywhere on the device, only the first
                    // entry carries it.
                    if (lowBatIseId != 0)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                        lowBatIseId = 0;
                    }

                    operatableChannels.Add(operatableChannel);
                });

            return operatableChannels;
        }

        /// <inheritdoc/>
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            // No extra actions are offered for any input action.
            return Enumerable.Empty<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)>();
        }

        /// <inheritdoc/>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
        {
            // The value passes through unformatted for every value type.
            return valueToFormat;
        }
    }
}
