/*
 * Marks a field so that it takes no part in device handling. Every capability flag is false and
 * every command string is empty. Every channel, capability, report-property and additional-action
 * query returns an empty collection. Range queries still answer: the minimum is 0 for every
 * request, and the maximum is 1 only for the switch, temperature, report, query, channel and
 * percentage groups. Value formatting passes its input through unchanged, so a caller that works
 * through this attribute finds nothing to do and hits no error.
 */
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Homematic.ApiClient;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Limited to fields, so the compiler rejects this attribute on types, properties or methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IgnoreAttribute : HomematicPropertyAttribute
    {
        public override bool HandlesMultipleChannels => false;
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;
        /// <summary>
        /// Value queries are off here, and so is every other Can* flag below, so a field with this
        /// attribute advertises no operation at all.
        /// </summary>
        public override bool CanQueryValue => false;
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
        /// Every command string is empty; only the two colour patterns below differ.
        /// </summary>
        public override string TurnOnValue => string.Empty;
        public override string AutoModeValue => string.Empty;
        public override string ManuModeValue => string.Empty;
        public override string TurnOffValue => string.Empty;
        public override string TurnOnWithLevelValue => string.Empty;
        public override string SetTargetTemperatureValue => string.Empty;
        public override string SetPercentageValue => string.Empty;
        /// <summary>
        /// The colour patterns are the bare "{0}" placeholder rather than empty, so used as a
        /// composite format pattern they yield only the inserted value.
        /// </summary>
        public override string SetColorTemperatureValue => "{0}";
        public override string SetColorValue => "{0}";

        /// <summary>
        /// Every branch returns 0, default included, so the lower bound is 0 for any request,
        /// listed or not.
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
        /// Colour groups and any unlisted request get 0, so for them the minimum and maximum are
        /// both 0.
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
        /// <summary>
        /// The off-state query value and the display name are empty strings, like the command
        /// values above.
        /// </summary>
        public override string QueryOffStateValue => "";
        public override string Name => "";
        /// <summary>
        /// A new list is built on each read, so a caller that changes the returned list does not
        /// affect later reads; its single entry is Other.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>() { AlexaSmartHomeDeviceDisplayCategory.Other };

        /// <summary>
        /// The target-typed new gives a fresh, empty list on each read.
        /// </summary>
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new();
        /// <summary>
        /// The List-returning queries turn an empty sequence into a List with ToList, so callers
        /// get an empty, changeable list and never null.
        /// </summary>
        public override List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels) => Enumerable.Empty<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability>().ToList();
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config) => Enumerable.Empty<Channel>().ToList();
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config) => Enumerable.Empty<OperatableChannel>().ToList();
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase) => Enumerable.Empty<ReportProperty>().ToList();
        /// <summary>
        /// These two return the empty sequence without ToList, which fits their IEnumerable return
        /// types.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction) => Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();

        /// <summary>
        /// Ignores valueType and returns valueToFormat exactly as given, null included.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => valueToFormat;
    }
}
