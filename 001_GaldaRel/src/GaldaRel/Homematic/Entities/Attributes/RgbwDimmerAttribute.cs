/*
 * Maps an RGBW colour dimmer onto an Alexa light that can be switched, dimmed, coloured and set to
 * a colour temperature, by overriding the members of HomematicPropertyAttribute. The fixed
 * properties declare what the device supports and the format strings for the values written to it,
 * while MinimumValue and MaximumValue give the range each kind of request may use.
 * GetOperatableChannels turns each channel into an OperatableChannel whose action-to-datapoint
 * table is later read by writers such as ColorValueToIseIdValues. GetReportPropertiesOnAction
 * describes which datapoint or fixed value answers each Alexa property after a request, attaching
 * converters that turn raw level fractions and rgb strings into reported values. The shown members
 * keep no state between calls.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Device attribute for RGBW colour dimmers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RgbwDimmerAttribute : HomematicPropertyAttribute
    {
        /// <inheritdoc />
        public override string Name => "HueColorDimmer";

        /// <inheritdoc />
        public override string QueryOffStateValue => "0.000000";

        /// <inheritdoc />
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new(){AlexaSmartHomeDeviceDisplayCategory.Light};

        /// <inheritdoc />
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new(){AlexaSmartHomeApplianceCategory.Light};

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
        public override bool CanTurnOnWithLevel => true;

        /// <inheritdoc />
        public override bool CanIncrementLevel => true;

        /// <inheritdoc />
        public override bool CanDecrementLevel => true;

        /// <inheritdoc />
        public override bool CanSetTemperature => false;

        /// <inheritdoc />
        public override bool CanIncrementTemperature => false;

        /// <inheritdoc />
        public override bool CanDecrementTemperature => false;

        /// <inheritdoc />
        public override bool CanBoostTemperature => false;

        /// <inheritdoc />
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType =>
            DeviceLevelParameterTypeEnum.Percent;

        /// <inheritdoc />
        public override string TurnOnValue => "1";

        /// <inheritdoc />
        public override string AutoModeValue => string.Empty;

        /// <inheritdoc />
        public override string ManuModeValue => string.Empty;

        /// <inheritdoc />
        public override string TurnOffValue => "0";

        /// <inheritdoc />
        public override string TurnOnWithLevelValue => "{0}";

        /// <inheritdoc />
        public override string SetTargetTemperatureValue => "";
        
        /// <inheritdoc />
        public override string SetPercentageValue => "{0}";

        /// <inheritdoc />
        public override string SetColorTemperatureValue => "{0}";

        /// <inheritdoc />
        public override string SetColorValue => "{0}";

        /// <summary>
        /// Returns the ise id of the first channel in the sequence, ignoring every later one.
        /// </summary>
        private static int DeviceChannelIseId(IEnumerable<Channel> possibleDeviceChannels)
        {
            // First() throws InvalidOperationException when the sequence is empty, so callers must
            // pass at least one channel.
            return possibleDeviceChannels.First().IseId;
        }

        /// <summary>
        /// Turns a raw RGBW datapoint string into the HsbColor that is reported to Alexa, falling
        /// back to a default HsbColor whenever the text cannot be parsed.
        /// </summary>
        private static HsbColor HsbColorFromRgbwDatapointValue(string rgbwDatapointValue)
        {
            // The pattern accepts exactly four comma-separated unsigned integers with no spaces,
            // and Regex.Match finds the first such run anywhere in the string. For example,
            // "rgb(255,0,0,255)" captures "255,0,0,255", while "rgb(255, 0, 0, 255)" fails because
            // of the spaces. A null input makes Regex.Match throw ArgumentNullException rather
            // than reach the fallback.
            var match = Regex.Match(rgbwDatapointValue, @"rgb\((\d+,\d+,\d+,\d+)\)");
            // The pattern has one capturing group, so a successful match always has two groups:
            // the whole match and group 1.
            if(!match.Success || match.Groups.Count < 2)
            {
                // A string that does not match is reported as a default HsbColor rather than
                // raising an error.
                return new HsbColor();
            }

            // Group 1 holds only the digits and commas, without the surrounding "rgb(" and ")".
            var matchedValue = match.Groups[1].Value;
            // Since the pattern requires exactly three commas, a successful match always splits
            // into four parts.
            var rgbStrings = matchedValue.Split(",");
            // This guard repeats the pattern's rule and only returns the default if the split ever
            // gives another count.
            if(rgbStrings.Length != 4)
            {
                return new HsbColor();
            }

            // The parts stay strings here and are passed unparsed to ColorValue.CreateFromRgb in
            // red, green, blue, brightness order. With "255,0,0,255" that is red "255", green "0",
            // blue "0" and fourth value "255".
            var red = rgbStrings[0];
            var green = rgbStrings[1];
            var blue = rgbStrings[2];
            var brightness = rgbStrings[3];
            // The fourth captured number goes into the brightness argument, which matches the
            // fixed 255 that ColorValueToIseIdValues writes in the same position.
            var rgbColorValue = ColorValue.CreateFromRgb(red, green, blue, brightness);

            // The HSB conversion itself happens in ColorValue.CalculatedHsbColor.
            return rgbColorValue.CalculatedHsbColor();
        }

        /// <summary>
        /// Scales a hue number by 1.8 into the HsbColor hue, with saturation and brightness fixed
        /// at full.
        /// </summary>
        private static HsbColor GetHsbColorFromHomematicHueValue(double homematicHueValue)
        {
            // Worked example: 100 becomes 180, and 200, the maximum MaximumValue returns for
            // SetColorRequest, becomes 360.
            double alexaHueValue = homematicHueValue * 1.8;
            // Saturation and brightness are always 1, so any saturation or brightness held by the
            // device is not reflected in the result.
            return new HsbColor {Hue = alexaHueValue, Saturation = 1, Brightness = 1};
        }

        /// <summary>
        /// Finds the first usable datapoint of a given type across channels, or null when none of
        /// them has one.
        /// </summary>
        private static Datapoint FirstDatapointOfType(
            IEnumerable<Channel> deviceChannels,
            DeviceChannelDatapointType datapointType)
        {
            // Each channel contributes only its first datapoint of the type, or null. The first
            // one with an ise id above zero wins, so a channel whose first matching datapoint has
            // id 0 is skipped even if it holds a later one with a valid id. The null-conditional
            // comparison makes null entries count as not matching.
            return deviceChannels
                .Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType))
                .FirstOrDefault(dp => dp?.IseId > 0);
        }

        /// <inheritdoc />
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // Gives the lowest value accepted for each request. Every request type returns 0
            // except the three colour temperature requests, which start at 3000 Kelvin. Request
            // types not listed also fall to 0 through the discard arm.
            return deviceRequest switch
            {
                HomematicDeviceActionRequestEnum.TurnOnRequest
                    or HomematicDeviceActionRequestEnum.TurnOffRequest
                    or HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.ProActivelyReport
                    or HomematicDeviceActionRequestEnum.QueryStateRequest
                    or HomematicDeviceActionRequestEnum.ChangeChannelRequest
                    => 0,
                HomematicDeviceActionRequestEnum.SetPercentageRequest
                    or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
                    or HomematicDeviceActionRequestEnum.DecrementPercentageRequest
                    => 0,
                HomematicDeviceActionRequestEnum.SetColorTemperatureRequest 
                    or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest 
                    or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest
                    => 3000,
                HomematicDeviceActionRequestEnum.SetColorRequest=> 0,
                _ => 0
            };
        }

        /// <inheritdoc />
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            // Gives the highest value accepted for each request. Switching, query and percentage
            // requests top out at 1, so the level is treated as a 0 to 1 fraction, the same scale
            // the brightness converters later multiply by 100. Colour temperature tops out at 6500
            // Kelvin, SetColorRequest at 200, and any other request at 0.
            return deviceRequest switch
            {
                HomematicDeviceActionRequestEnum.TurnOnRequest
                    or HomematicDeviceActionRequestEnum.TurnOffRequest
                    or HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
                    or HomematicDeviceActionRequestEnum.ProActivelyReport
                    or HomematicDeviceActionRequestEnum.QueryStateRequest
                    or HomematicDeviceActionRequestEnum.ChangeChannelRequest
                    => 1,
                HomematicDeviceActionRequestEnum.SetPercentageRequest
                    or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
                    or HomematicDeviceActionRequestEnum.DecrementPercentageRequest
                    => 1,
                HomematicDeviceActionRequestEnum.SetColorTemperatureRequest 
                    or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest 
                    or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest
                    => 6500,
                HomematicDeviceActionRequestEnum.SetColorRequest=> 200,
                _ => 0
            };
        }

        /// <inheritdoc />
        public override List<Channel> GetValidChannels(
            List<Channel> deviceChannels,
            HConnectClientConfiguration config)
        {
            // Every channel is accepted, and ToList returns a new list, so the caller may change
            // the result without touching deviceChannels. The configuration is not consulted.
            return deviceChannels.ToList();
        }

        /// <inheritdoc />
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            // The capabilities do not depend on the channels passed in: the default set is
            // extended with power, colour, brightness and colour temperature controllers, one for
            // each Alexa property that GetReportPropertiesOnAction can report.
            return CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, AlexaInterfaceCapabilityName.PowerState),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ColorController, null, true, true, AlexaInterfaceCapabilityName.Color),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.BrightnessController, null, true, true, AlexaInterfaceCapabilityName.Brightness),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ColorTemperatureController, null, true, true, AlexaInterfaceCapabilityName.ColorTemperatureInKelvin));
        }

        /// <inheritdoc />
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(
            HomematicDeviceActionEnum deviceAction)
        {
            // Lists any follow-up actions that a given action triggers, each paired with the kind
            // of value it carries.
            var actions =  new List<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
            
            // Only setColor triggers a follow-up, and every other action returns an empty list.
            switch (deviceAction)
            {
                case HomematicDeviceActionEnum.setColor:
                    // A colour request is followed by a setPercentage action carrying a brightness
                    // value, so the level datapoint is written as well as the colour. That value
                    // is formatted by FormatAdditionalDeviceActionValue.
                    actions.Add((HomematicDeviceActionEnum.setPercentage, HomematicDeviceActionValueType.Brightness));
                    break;
            }
            
            // A new list is built on each call, so callers may add to it freely.
            return actions;
        }

        /// <inheritdoc />
        public override string FormatAdditionalDeviceActionValue(
            HomematicDeviceActionValueType valueType,
            string valueToFormat)
        {
            // A brightness value is placed into the SetPercentageValue template "{0}" through
            // TryFormat, and any other value type is returned unchanged.
            var formattedValue = valueType switch
            {
                HomematicDeviceActionValueType.Brightness => SetPercentageValue.TryFormat(valueToFormat),
                _ => valueToFormat,
            };
            return formattedValue;
        }

        /// <inheritdoc />
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(
            DeviceAction deviceAction,
            List<Channel> deviceChannels)
        {
            // Always returns an empty sequence, whatever the action or channels are.
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <inheritdoc />
        public override Dictionary<int, string> ColorValueToIseIdValues(
            IEnumerable<OperatableChannel> channels,
            ColorValue colorValue)
        {
            // Picks the first channel whose setColor entry exists and is non-zero. If no channel
            // has one, FirstDefault yields 0 and the colour is keyed under ise id 0.
            int colorChannelIseId = channels
                .Select(channel => channel.OperationDatapointIseIds.TryGetValue(OperationDatapointNameEnum.setColor, out int iseId) ? iseId : 0)
                .FirstOrDefault(i => i != 0);

            // The fourth component is always 255, whatever brightness colorValue holds. For
            // example, red 255, green 128 and blue 0 give "rgb(255,128,0,255)", the same shape
            // that HsbColorFromRgbwDatapointValue parses back.
            string colorValueString = $"rgb({colorValue.Red},{colorValue.Green},{colorValue.Blue},255)";

            // The result always holds exactly one entry, mapping the chosen datapoint to the
            // colour string.
            return new Dictionary<int, string>
            {
                {colorChannelIseId, colorValueString}
            };
        }

        /// <inheritdoc />
        public override List<ReportProperty> GetReportPropertiesOnAction(
            DeviceAction deviceAction,
            List<Channel> channels,
            string eventBase)
        {
            // Builds the properties reported back to Alexa after a request. Each ReportProperty
            // carries the request, the Alexa interface and property name, either a fixed value or
            // the ise id of the datapoint to read (0 when that datapoint is missing), the reported
            // type, the source type and an optional converter from the raw value.
            var reportProperties = new List<ReportProperty>();

            // Requests without a case, such as temperature or channel change requests, fall
            // through and return an empty list.
            switch (deviceAction.DeviceActionRequest)
            {
                // After switching on, the power state is reported as a fixed ON, while brightness
                // and colour are read back from the device.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            "ON",
                            typeof(string),
                            typeof(string)));
                    // The Level datapoint holds a 0 to 1 decimal, which is scaled to a whole
                    // percent. For example, 0.45 becomes 45. Convert.ToInt32 rounds halves to the
                    // nearest even number, so 0.125 becomes 12.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // Colour is read from the first RgbwColor datapoint as a string and parsed by
                    // HsbColorFromRgbwDatapointValue, which yields a default HsbColor if the text
                    // does not parse.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    // Only the switch-on case reaches this break, so properties never mix between
                    // cases.
                    break;
                // After switching off, power is a fixed OFF and brightness a fixed 0, without
                // reading the level, but colour is still read from the device.
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            "OFF",
                            typeof(string),
                            typeof(string)));
                    // The source type here is int rather than decimal because the value is the
                    // constant 0, not a datapoint id, and no converter is given.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            0,
                            typeof(int),
                            typeof(int)));
                    // Colour is still read after switching off, so the last colour stays visible
                    // to Alexa.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    break;
                // After a colour request, power is a fixed ON and brightness is read back, but the
                // colour is echoed from the request instead of being read from the device.
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            "ON",
                            typeof(string),
                            typeof(string)));
                    // Brightness is read here because a colour request also triggers the
                    // brightness follow-up from GetAdditionalDeviceActions.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // DeviceActionRequestedValue is passed through unconverted, with HsbColor as
                    // both source and reported type, so the request must already carry an
                    // HsbColor.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            deviceAction.DeviceActionRequestedValue,
                            typeof(HsbColor),
                            typeof(HsbColor)));
                    break;
                // For percentage requests the power state is derived from the level rather than
                // fixed: any level above 0 reports ON, and exactly 0 reports OFF.
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(string),
                            typeof(decimal),
                            o => ((decimal) o) > 0 ? "ON" : "OFF"));
                    // The new level is read back and scaled to a whole percent by the same rule
                    // used after switching on.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // Colour is read back unchanged so that the report stays complete after a
                    // brightness change.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    break;
                // Increment follows the same pattern as set: power is derived from the level, then
                // brightness and colour are read back.
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(string),
                            typeof(decimal),
                            o => ((decimal) o) > 0 ? "ON" : "OFF"));
                    // The brightness reported is whatever level the device holds after the step,
                    // not the size of the increment.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // Colour is read from the device here as well, in the same way as in the other
                    // cases.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    break;
                // Decrement matches increment. Once the level reaches 0, the power converter
                // reports OFF.
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(string),
                            typeof(decimal),
                            o => ((decimal) o) > 0 ? "ON" : "OFF"));
                    // Brightness here uses the same ×100 scaling and rounding as the other cases.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // Colour again comes from the first RgbwColor datapoint with a positive id.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    break;
                // A proactive report reads power, brightness and colour from the device, the same
                // three properties as the percentage cases, but not colour temperature.
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(string),
                            typeof(decimal),
                            o => ((decimal) o) > 0 ? "ON" : "OFF"));
                    // The brightness read here is the same Level datapoint that decides the power
                    // state above.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // If no RgbwColor datapoint exists, the ise id is 0 and the colour property
                    // points at that id.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    break;
                // A state query is the only case that reports all four properties, adding colour
                // temperature to power, brightness and colour.
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(string),
                            typeof(decimal),
                            o => ((decimal) o) > 0 ? "ON" : "OFF"));
                    // This brightness property uses the same Level datapoint and ×100 conversion
                    // as the other cases.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.Level)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32((decimal) o * 100)));
                    // Colour is parsed from the rgb string in the same way as in the other
                    // read-back cases.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorController,
                            "color",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.RgbwColor)?.IseId ?? 0,
                            typeof(HsbColor),
                            typeof(string),
                            datapointValue => HsbColorFromRgbwDatapointValue((string)datapointValue)));
                    // Colour temperature is read from the WhiteColorTemperature datapoint and
                    // converted to int with no scaling, so the datapoint is expected to hold
                    // Kelvin directly within the 3000 to 6500 range.
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorTemperatureController,
                            "colorTemperatureInKelvin",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.WhiteColorTemperature)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32(o)));
                    // This break ends the query case, which is the only one to add four
                    // properties.
                    break;
                // All three colour temperature requests report only the colour temperature, read
                // back from the device.
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest
                    or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest
                    or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    reportProperties.Add(
                        new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ColorTemperatureController,
                            "colorTemperatureInKelvin",
                            FirstDatapointOfType(channels, DeviceChannelDatapointType.WhiteColorTemperature)?.IseId ?? 0,
                            typeof(int),
                            typeof(decimal),
                            o => Convert.ToInt32(o)));
                    // No power, brightness or colour entries are added for colour temperature
                    // changes.
                    break;
            }

            // The list may be empty when the request matched no case.
            return reportProperties;
        }
        
        /// <inheritdoc />
        public override List<OperatableChannel> GetOperatableChannels(
            List<Channel> deviceChannels,
            HConnectClientConfiguration config)
        {
            // Builds one OperatableChannel per input channel, in input order, including channels
            // flagged IgnoreChannel; the flag is copied and left for later code to act on.
            var operatableChannels = new List<OperatableChannel>();
            
            // Each channel is handled on its own, so datapoints are never borrowed from another
            // channel.
            foreach(var channel in deviceChannels)
            {
                // Only the first datapoint of each type in a channel is used, and a missing one
                // becomes ise id 0 in the table below.
                var rgbChannelDatapoint = channel.Datapoints
                    .FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.RgbwColor);
                // The Level datapoint serves switching, all percentage actions and the on/off
                // query.
                var levelDatapoint = channel.Datapoints
                    .FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
                // A channel without a WhiteColorTemperature datapoint still lists
                // setColorTemperature, mapped to ise id 0.
                var colorTemperatureDatapoint = channel.Datapoints
                    .FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.WhiteColorTemperature);
                
                // The ApplianceId falls back to an empty string when the channel has no address.
                // The FriendlyDescription is the channel name after a fixed "Gerät: " prefix.
                // queryOnOffState appears in the datapoint table but not in Actions, so it can be
                // looked up without being offered as an action.
                var operationDatapointIseIds = new OperatableChannel
                {
                    ChannelIndex = channel.Index,
                    IgnoreChannel = channel.IgnoreChannel,
                    ChannelIseId = channel.IseId,
                    Device = channel.Device,
                    ApplianceId = channel.Address?.CleanApplianceId() ?? "",
                    FriendlyName = channel.Name,
                    FriendlyDescription = $"Gerät: {channel.Name}",
                    Actions = new List<OperationDatapointNameEnum>
                    {
                        OperationDatapointNameEnum.turnOn,
                        OperationDatapointNameEnum.turnOff,
                        OperationDatapointNameEnum.setPercentage, 
                        OperationDatapointNameEnum.incrementPercentage, 
                        OperationDatapointNameEnum.decrementPercentage,
                        OperationDatapointNameEnum.setColor,
                        OperationDatapointNameEnum.setColorTemperature
                    },
                    OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>
                    {
                        {OperationDatapointNameEnum.turnOn, levelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.turnOff, levelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.setPercentage, levelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.incrementPercentage, levelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.decrementPercentage, levelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.setColor, rgbChannelDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.setColorTemperature, colorTemperatureDatapoint?.IseId ?? 0},
                        {OperationDatapointNameEnum.queryOnOffState, levelDatapoint?.IseId ?? 0},
                    },
                    Scopes = channel.Scopes,
                    Rooms = channel.Rooms,
                    Trades = channel.Trades,
                    CustomCommandSequences = channel.CustomCommandSequences,
                };
                // Custom command sequences extend the channel's actions. The loop requires
                // CustomCommandSequences to be non-null, because it is copied straight from the
                // channel.
                foreach (var customCommandSequence in operationDatapointIseIds.CustomCommandSequences)
                {
                    // This is the same list object as the OperatableChannel's Actions, so adding
                    // to it updates the channel directly.
                    var actions = operationDatapointIseIds.Actions;
                    // The Contains check keeps each command in Actions at most once, even when
                    // several sequences share an original command.
                    if(!actions.Contains(customCommandSequence.OriginalCommand))
                    {
                        // A command that is not yet listed, such as one outside the seven
                        // defaults, is appended at the end.
                        actions.Add(customCommandSequence.OriginalCommand);
                    }
                    // TryAdd leaves an existing mapping untouched, so a built-in command keeps its
                    // real datapoint id. Only commands new to the table get -1.
                    operationDatapointIseIds.OperationDatapointIseIds.TryAdd(
                        customCommandSequence.OriginalCommand,
                        -1);
                }
                // The channel is added after its custom commands are merged in, so the result
                // already holds the full set.
                operatableChannels.Add(operationDatapointIseIds);
            }
            
            // An empty deviceChannels list gives an empty result.
            return operatableChannels;
        }
    }
}
