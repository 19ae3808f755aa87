/*
 * Describes, for Alexa, a Homematic light channel that switches on and off, dims and takes a color
 * value, and turns its raw channel values into Alexa report values. GetOperatableChannels builds
 * one OperatableChannel per device channel, and every action in it points at that channel's own
 * ISE id. GetCapabilities advertises power, color and brightness controllers.
 * GetReportPropertiesOnAction builds the properties reported after each request, reading values
 * through the first channel's ISE id and converting them with lambdas. A setColor action also
 * triggers a brightness setPercentage follow-up, whose value is filled into the SetPercentageValue
 * template.
 */
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities.Attributes.Base;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using static DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaSmartHomeInterface;
using static DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.CapabilityFactory;
using static DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaInterfaceCapabilityName;
using Newtonsoft.Json;
using GaldaRel.Homematic.Enums;
using GaldaRel.Controllers;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// AttributeUsage restricts this attribute to fields; it carries no state of its own, only
    /// fixed answers through the overrides below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HueColorDimmerAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// False here fits the rest of the class, since every report property reads only the first
        /// channel given to it.
        /// </summary>
        public override bool HandlesMultipleChannels => false;
        public override string Name => "HueColorDimmer";
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;
        public override bool CanQueryValue => true;
        public override bool CanTurnOn => true;
        public override bool CanTurnOff => true;
        public override bool CanTurnOnWithLevel => true;
        public override bool CanIncrementLevel => true;
        public override bool CanDecrementLevel => true;
        public override bool CanSetTemperature => false;
        public override bool CanIncrementTemperature => false;
        public override bool CanDecrementTemperature => false;
        public override bool CanBoostTemperature => false;
        /// <summary>
        /// Percent matches the 0 to 1 range that MaximumValue returns for the percentage requests;
        /// the brightness converters scale that fraction by 100 for Alexa.
        /// </summary>
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;
        /// <summary>
        /// The on and off values are the plain text level extremes "1" and "0", the same bounds as
        /// MinimumValue and MaximumValue give for TurnOn and TurnOff.
        /// </summary>
        public override string TurnOnValue => "1";
        public override string AutoModeValue => string.Empty;
        public override string ManuModeValue => string.Empty;
        public override string TurnOffValue => "0";
        /// <summary>
        /// Each "{0}" template is filled with the requested value as it stands, so a level of 0.5
        /// stays "0.5"; FormatAdditionalDeviceActionValue applies SetPercentageValue this way.
        /// </summary>
        public override string TurnOnWithLevelValue => "{0}";
        public override string SetTargetTemperatureValue => "";
        public override string SetPercentageValue => "{0}";
        public override string SetColorTemperatureValue => "{0}";
        public override string SetColorValue => "{0}";
        /// <summary>
        /// The off state is given as zero written with six decimal places, rather than as
        /// TurnOffValue's "0".
        /// </summary>
        public override string QueryOffStateValue => "0.000000";
        /// <summary>
        /// Each read of either category list builds a new single-entry list, so callers may change
        /// the returned list without affecting later reads.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.Light };
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.Light };
        /// <summary>
        /// Every request type gets a lower bound of zero, both the listed cases and any others
        /// through the fallback after the switch.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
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
                    return 0.0m;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 0.0m;
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return 0.0m;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 0.0m;
            }
            return 0.0m;
        }
        /// <summary>
        /// The upper bound is 1.0 for every listed request except SetColorRequest, which allows
        /// 200; GetHsbColor scales that 0 to 200 range onto 0 to 360 degrees of hue.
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
                    return 1.0m;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return 1.0m;
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return 1.0m;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 200.0m;
            }
            // Request types not listed in the switch get an upper bound of 0.0, the same as their
            // lower bound.
            return 0.0m;
        }
        /// <summary>
        /// Every device channel is accepted whatever the configuration holds; ToList returns a new
        /// list, so the caller's list is not the one handed back.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels,
            HConnectClientConfiguration config) => deviceChannels.ToList();
        /// <summary>
        /// Enumerable.First throws InvalidOperationException on an empty sequence, so every report
        /// case except TurnOff's power and brightness pair needs at least one channel.
        /// </summary>
        int DeviceChannelIseId(IEnumerable<Channel> possibleDeviceChannels) => possibleDeviceChannels.First().IseId;
        /// <summary>
        /// Adds the power, color and brightness controllers to the default capability list, one
        /// controller for each kind of property that GetReportPropertiesOnAction reports.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels) =>
            DefaultCapabilities().Include(
                Capability(PowerController, null, true, true, PowerState),
                Capability(LightColorController, null, true, true, Color),
                Capability(LightBrightnessController, null, true, true, Brightness));
        /// <summary>
        /// Only setColor yields a follow-up action, a setPercentage of the Brightness value type;
        /// every other action returns an empty list.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(
            HomematicDeviceActionEnum deviceAction)
        {
            List<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> additionalActions = [];
            if (deviceAction == HomematicDeviceActionEnum.setColor)
                additionalActions.Add((HomematicDeviceActionEnum.setPercentage,
                    HomematicDeviceActionValueType.Brightness));
            return additionalActions;
        }
        /// <summary>
        /// Brightness values go through the "{0}" percentage template via TryFormat; any other
        /// value type, including a null value, comes back unchanged.
        /// </summary>
        public override string? FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType,
            string? valueToFormat)
        {
            if (valueType == HomematicDeviceActionValueType.Brightness)
                return SetPercentageValue.TryFormat(valueToFormat);
            return valueToFormat;
        }
        /// <summary>
        /// Maps the raw channel value onto hue degrees by multiplying it by 1.8; for example, 100
        /// becomes 180 and 200 becomes 360.
        /// </summary>
        private HsbColor GetHsbColor(double homematicHueValue)
        {
            Double hueValue = homematicHueValue * 1.8;
            // Saturation and brightness are fixed at 1.0, so the reported color always has full
            // saturation and full brightness whatever the dim level is; the level is reported
            // separately as "brightness".
            Double saturation = (double)1.0;
            Double brightness = (double)1.0;
            HsbColor hsb = new HsbColor();
            hsb.Hue = hueValue;
            hsb.Saturation = saturation;
            hsb.Brightness = brightness;
            return hsb;
        }
        /// <summary>
        /// This type adds no extra actions of its own; the setColor follow-up is declared through
        /// GetAdditionalDeviceActions instead.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction,
            List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();
        /// <summary>
        /// Every listed request yields the same three properties, power, brightness and color, each
        /// either a constant or a channel ISE id plus a converter. Request types not listed return
        /// an empty list.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction,
            List<Channel> deviceChannels, string eventBase)
        {
            List<ReportProperty> reportProperties = [];
            var deviceActionRequest = deviceAction.DeviceActionRequest;
            switch (deviceActionRequest)
            {
                // On TurnOn, power is reported as the constant "ON", while brightness and color
                // are read from the channel.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        "ON", typeof(String), typeof(String)));
                    // The boxed value must be a decimal for the (decimal)o unboxing to succeed.
                    // Convert.ToInt32 rounds half to even, so a level of 0.445 becomes 44.5 and is
                    // reported as 44, and 0.455 becomes 45.5 and is reported as 46.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    // The color is read from the same ISE id as the brightness, and the value must
                    // be a boxed double for the cast to succeed.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                // On TurnOff, power and brightness are the constants "OFF" and 0; the brightness
                // is given as an int with no converter, and only the color is still read from the
                // channel.
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        "OFF", typeof(String), typeof(String)));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        0, typeof(int), typeof(int)));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                // SetColor reports power "ON" even if the channel's level is zero, unlike the
                // percentage cases, which derive power from the level.
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        "ON", typeof(String), typeof(String)));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                // Power is derived from the level: any value above zero reports "ON", so 0.01
                // gives "ON" and exactly 0 gives "OFF".
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        DeviceChannelIseId(deviceChannels), typeof(String), typeof(decimal), (o) => ((decimal)o > 0.0m ? "ON" : "OFF")));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                // Increment, decrement, proactive report and query all use the same three
                // properties as SetPercentage; a change to one converter should be made in each of
                // these cases to keep them consistent.
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        DeviceChannelIseId(deviceChannels), typeof(String), typeof(decimal), (o) => ((decimal)o > 0.0m ? "ON" : "OFF")));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        DeviceChannelIseId(deviceChannels), typeof(String), typeof(decimal), (o) => ((decimal)o > 0.0m ? "ON" : "OFF")));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        DeviceChannelIseId(deviceChannels), typeof(String), typeof(decimal), (o) => ((decimal)o > 0.0m ? "ON" : "OFF")));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
                // A state query reports the live channel value through the same conversions, so
                // 0.75 gives power "ON", brightness 75, and a hue of 1.35 degrees from
                // GetHsbColor.
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, PowerController, "powerState",
                        DeviceChannelIseId(deviceChannels), typeof(String), typeof(decimal), (o) => ((decimal)o > 0.0m ? "ON" : "OFF")));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightBrightnessController, "brightness",
                        DeviceChannelIseId(deviceChannels), typeof(int), typeof(decimal), (o) => (Convert.ToInt32((decimal)o * 100))));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, LightColorController, "color",
                        DeviceChannelIseId(deviceChannels), typeof(HsbColor), typeof(double), (o) => (GetHsbColor((double)o))));
                    break;
            }
            return reportProperties;
        }
        /// <summary>
        /// Builds one OperatableChannel for each input channel, ignored ones included, since
        /// IgnoreChannel is copied across rather than filtered on.
        /// </summary>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            List<OperatableChannel> result = [];
            foreach (var channel in deviceChannels)
            {
                // ApplianceId falls back to an empty string when the channel has no address;
                // FriendlyDescription prefixes the channel name with a fixed German label.
                OperatableChannel resultOperatableChannel = new OperatableChannel
                {
                    ChannelIndex = channel.Index,
                    IgnoreChannel = channel.IgnoreChannel,
                    ChannelIseId = channel.IseId,
                    Device = channel.Device,
                    ApplianceId = channel.Address?.CleanApplianceId() ?? "",
                    FriendlyName = channel.Name,
                    FriendlyDescription = $"Gerät: {channel.Name}",
                    Actions = [
                        OperationDatapointNameEnum.turnOn,
                        OperationDatapointNameEnum.turnOff,
                        OperationDatapointNameEnum.setPercentage,
                        OperationDatapointNameEnum.incrementPercentage,
                        OperationDatapointNameEnum.decrementPercentage,
                        OperationDatapointNameEnum.setColor,
                        OperationDatapointNameEnum.setColorTemperature,
                        ],
                    OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>(){
                        {OperationDatapointNameEnum.turnOn, channel.IseId },
                        {OperationDatapointNameEnum.turnOff, channel.IseId },
                        {OperationDatapointNameEnum.setPercentage, channel.IseId },
                        {OperationDatapointNameEnum.incrementPercentage, channel.IseId },
                        {OperationDatapointNameEnum.decrementPercentage, channel.IseId },
                        {OperationDatapointNameEnum.setColor, channel.IseId },
                        {OperationDatapointNameEnum.setColorTemperature, channel.IseId },
                        {OperationDatapointNameEnum.queryOnOffState, channel.IseId },
                        },
                    Scopes = channel.Scopes,
                    Rooms = channel.Rooms,
                    Trades = channel.Trades,
                    CustomCommandSequences = channel.CustomCommandSequences
                };
                // The loop requires CustomCommandSequences to be non-null. Each sequence's
                // original command is added to Actions at most once, and gets the datapoint id -1
                // only if it has none yet, so a sequence on turnOn keeps that channel's real ISE
                // id.
                foreach (CustomCommandSequence customCommandSequence in resultOperatableChannel.CustomCommandSequences)
                {
                    var actions = resultOperatableChannel.Actions;
                    if (!actions.Contains(customCommandSequence.OriginalCommand))
                    {
                        actions.Add(customCommandSequence.OriginalCommand);
                    }
                    resultOperatableChannel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
                }
                // Channels are added in input order, one result per input channel, so the output
                // lines up with the input list.
                result.Add(resultOperatableChannel);
            }
            return result;
        }
    }
}
