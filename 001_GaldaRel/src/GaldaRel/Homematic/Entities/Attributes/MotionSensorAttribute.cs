/*
 * Describes a query-only sensor device: it offers value queries but no switching, level,
 * temperature or colour operations, and answers range and format queries with fixed values.
 * GetValidChannels and GetOperatableChannels both pick the channels whose type is ClimateControl.
 * GetOperatableChannels turns each of those into an OperatableChannel that can query values and,
 * where the channel has them, the Motion and Brightness datapoints. A low-battery datapoint found
 * anywhere on the device is attached once, to the first such channel. Capabilities come from
 * CapabilityFactory.DefaultCapabilities, while report properties and additional actions are always
 * empty.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Homematic.ApiClient;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldaRel.Homematic.Entities.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MotionSensorAttribute : HomematicPropertyAttribute
    {
        public override bool HandlesMultipleChannels => false;
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;
        /// <summary>
        /// This is the only capability flag set to true; every other Can* flag is false.
        /// </summary>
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
        /// TurnOnValue and TurnOffValue are the literal strings "true" and "false", and
        /// QueryOffStateValue further down matches TurnOffValue.
        /// </summary>
        public override string TurnOnValue => "true";
        public override string AutoModeValue => string.Empty;
        public override string ManuModeValue => string.Empty;
        public override string TurnOffValue => "false";
        public override string TurnOnWithLevelValue => string.Empty;
        public override string SetTargetTemperatureValue => string.Empty;
        public override string SetPercentageValue => string.Empty;
        /// <summary>
        /// The colour patterns are the bare "{0}" placeholder, which formats to just the inserted
        /// value.
        /// </summary>
        public override string SetColorTemperatureValue => "{0}";
        public override string SetColorValue => "{0}";

        /// <summary>
        /// Every branch returns 0, default included, so the lower bound does not depend on the
        /// request.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return 0;
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return 0;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 0;
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return 0;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 0;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Returns 1 for the switch, temperature, report, query, channel and percentage groups.
        /// Colour groups and unlisted requests get 0, the same as their minimum.
        /// </summary>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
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
                    return 0;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 0;
                default:
                    return 0;
            }
        }
        public override string QueryOffStateValue => "false";
        /// <summary>
        /// Name is a fixed string and does not come from the channel.
        /// </summary>
        public override string Name => "Schalter";
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>() { AlexaSmartHomeDeviceDisplayCategory.Other };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new();
        /// <summary>
        /// The operatableChannels argument is not read, so every device of this kind gets the same
        /// default capability set.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels) => CapabilityFactory.DefaultCapabilities();
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();
        /// <summary>
        /// Returns a new empty list on each call, so no action produces report properties.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase) => new List<ReportProperty>();

        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Uses the same ClimateControl filter as GetOperatableChannels, so the two methods
            // agree on which channels count. Channels of other types are dropped, and an empty
            // input gives an empty list.
            return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList();
        }

        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            var operatableChannels = new List<OperatableChannel>();
            // Searches the datapoints of every channel, not only the ClimateControl ones, and
            // takes the first LowBattery datapoint. When there is none, or its IseId is 0, the
            // value is 0, which the loop below reads as "no low-battery datapoint".
            int lowBatIseId = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery)?.IseId ?? 0;
            // Channels are handled in input order, and that order decides which channel receives
            // the low-battery id.
            deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList().ForEach(dc =>
            {
                // Only the first Motion datapoint and the first Brightness datapoint of each
                // channel are used; later ones of the same type are ignored.
                var datapointMotion = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Motion);
                var datapointBrightness = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Brightness);

                // Each channel starts with queryValues as its only action and an empty id map, and
                // the other fields are copied from the channel. ApplianceId is the cleaned
                // address, or an empty string when Address is null.
                var operatableChannel = new OperatableChannel()
                {
                    IgnoreChannel = dc.IgnoreChannel,
                    ChannelIseId = dc.IseId,
                    Device = dc.Device,
                    ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                    FriendlyName = dc.Name,
                    FriendlyDescription = "Gerät: " + dc.Name,
                    Actions = new() { OperationDatapointNameEnum.queryValues },
                    OperationDatapointIseIds = new(),
                    Scopes = dc.Scopes,
                    Rooms = dc.Rooms,
                    Trades = dc.Trades,
                    CustomCommandSequences = dc.CustomCommandSequences
                };

                // Each optional datapoint adds its IseId under the matching key and also the
                // matching query action, so the action list and the id map stay in step. Each key
                // is added at most once per channel.
                if (datapointMotion != null)
                {
                    operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryMotion, datapointMotion.IseId);
                    operatableChannel.Actions.Add(OperationDatapointNameEnum.queryMotion);
                }

                if (datapointBrightness != null)
                {
                    operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryBrightness, datapointBrightness.IseId);
                    operatableChannel.Actions.Add(OperationDatapointNameEnum.queryBrightness);
                }

                // Unlike motion and brightness, the low-battery id goes into the map without a
                // matching action. Setting lowBatIseId to 0 after first use sends it to one
                // channel only: with ClimateControl channels A and B in that order, A gets
                // queryLowbat and B does not.
                if (lowBatIseId != 0)
                {
                    operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                    lowBatIseId = 0;
                }

                // A channel is added even when it has neither Motion nor Brightness; it then
                // offers only queryValues.
                operatableChannels.Add(operatableChannel);
            });
            return operatableChannels;
        }

        /// <summary>
        /// Returns no additional actions, whatever the input action is.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
        }

        /// <summary>
        /// valueType is ignored and the text is returned unchanged.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
        {
            return valueToFormat;
        }
    }
}
