/*
 * Describes a dimmer-type device field to the Alexa side and turns its device channels into
 * Alexa-facing operations and reports. GetValidChannels and GetOperatableChannels keep only Dimmer
 * channels and map each operation to the ise id of the Level datapoint. Turn-on can instead go to
 * an OldLevel datapoint, depending on WithoutOldLevel. GetCapabilities declares power and
 * brightness control. After a device action, UpdateStatelistAfterDeviceAction writes the new value
 * back to the Level datapoint, and GetReportPropertiesOnAction turns the action into powerState
 * and brightness report properties. Levels are handled as fractions from 0 to 1, which are scaled
 * to 0–100 for brightness.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// The attribute can be placed only on fields. Apart from WithoutOldLevel, every member returns
    /// fixed metadata or derives its result from the channels and actions passed in, so one
    /// instance can serve any number of devices.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DimmerAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Selects the turn-on path. When true, turn-on sends "1" to the Level datapoint. When
        /// false, it sends "true" to the OldLevel datapoint, or to Level if the channel has no
        /// OldLevel.
        /// </summary>
        public bool WithoutOldLevel { get; set; }

        /// <summary>
        /// Only on/off and level operations are enabled, each on a single channel. Every
        /// temperature operation is switched off, which matches ThermostateDeviceType being
        /// NoThermostate.
        /// </summary>
        public override bool HandlesMultipleChannels => false;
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
        /// Together with MinimumValue and MaximumValue, the percent level is a fraction from 0 to
        /// 1, not 0 to 100.
        /// </summary>
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;

        public override string TurnOnValue => this.WithoutOldLevel ? "1" : "true";
        /// <summary>
        /// Mode values are empty because the dimmer has no thermostat modes.
        /// </summary>
        public override string AutoModeValue => string.Empty;

        public override string ManuModeValue => string.Empty;

        public override string TurnOffValue => "0";

        /// <summary>
        /// Each "{0}" is a template whose only placeholder receives the requested value unchanged.
        /// Scaling happens elsewhere.
        /// </summary>
        public override string TurnOnWithLevelValue => "{0}";
        /// <summary>
        /// This is empty because CanSetTemperature is false.
        /// </summary>
        public override string SetTargetTemperatureValue => "";
        public override string SetPercentageValue => "{0}";
        public override string SetColorTemperatureValue => "{0}";
        public override string SetColorValue => "{0}";
        /// <summary>
        /// The dimmer never asks for extra actions, whatever the request or channels are.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <summary>
        /// Every branch, including default, returns 0, so the lower bound is 0 for every request
        /// type.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch(deviceRequest)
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
        /// Every listed request has an upper bound of 1, and unlisted requests get 0. A 50%
        /// brightness is therefore the level 0.5, since GetReportPropertiesOnAction multiplies by
        /// 100.
        /// </summary>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch(deviceRequest)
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
                    return 1;
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return 1;
                default:
                    return 0;
            }
        }

        public override string Name => "Dimmer";

        /// <summary>
        /// This is the level text that stands for the off state: zero written with six decimal
        /// places.
        /// </summary>
        public override string QueryOffStateValue => "0.000000";

        /// <summary>
        /// The expression body builds a new list on each read, so a caller that changes the
        /// returned list does not affect later reads.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>
        {
            AlexaSmartHomeDeviceDisplayCategory.Light
        };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>()
        {
            AlexaSmartHomeApplianceCategory.Light
        };

        /// <summary>
        /// Only channels whose type is Dimmer are valid. Order is kept, and an empty list comes
        /// back when there are none.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            return deviceChannels
                   .Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer)
                   .ToList();
        }

        /// <summary>
        /// Walks the Dimmer channels in order and takes each channel's first datapoint of the given
        /// type. It returns the first non-null IseId it finds. For example, if channel A has no
        /// Level datapoint and channel B has Level with id 1234, the result is 1234. Unlike
        /// FirstDatapointOfType, an IseId of 0 or less still counts as a match here.
        /// </summary>
        private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            IEnumerable<int?> s = deviceChannels
                                  .Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer)
                                  .ToList()
                                  .Select(dc =>
                                  {
                                      Datapoint dp = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                                      return dp?.IseId;
                                  });

            // When no channel has the datapoint, FirstOrDefault yields a null int?, and
            // GetValueOrDefault turns that into 0.
            return s.FirstOrDefault(iseId => iseId.HasValue).GetValueOrDefault();
        }


        /// <summary>
        /// Adds two capabilities to the default set: PowerController with the enum's default
        /// capability name, and BrightnessController named brightness.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {

            return CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(
                    AlexaSmartHomeInterface.PowerController,
                    default(AlexaInterfaceCapabilityName)),
                CapabilityFactory.Capability(
                    AlexaSmartHomeInterface.BrightnessController,
                    AlexaInterfaceCapabilityName.brightness));
        }

        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
        }

        /// <summary>
        /// The value comes back unchanged, because no additional device actions exist to format.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
        {
            return valueToFormat;
        }

        /// <summary>
        /// A query only reads state, so it leaves the state list alone. Every other request stores
        /// the new value as "LEVEL" of type "double". The target datapoint is chosen by
        /// FirstDatapointOfType, which is passed in as the selector.
        /// </summary>
        public override void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            switch(deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    return;
                default:
                    deviceAction.UpdateDeviceActionState(
                    FirstDatapointOfType,
                    deviceChannels,
                    DeviceChannelDatapointType.Level,
                    "LEVEL",
                    "double");
                    return;
            }
        }

        /// <summary>
        /// Builds the properties reported after an action, with one list per call. Turn-on and
        /// turn-off report fixed values. Level-related requests read the action's NewValue. For
        /// example, "0.35" gives powerState ON and brightness 35, and "0" gives OFF and 0. Every
        /// other request gives an empty list.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            List<ReportProperty> reportProperties = new List<ReportProperty>();

            HomematicDeviceActionRequestEnum deviceRequest = deviceAction.DeviceActionRequest;
            string newValue = deviceAction.NewValue;
            switch(deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.TurnOnRequest:

                    // Turn-on reports ON with a fixed brightness of 5 and does not read the device
                    // level.
                    ReportProperty reportPropertyPower =
                        new ReportProperty(
                            deviceRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            "ON",
                            typeof(string), typeof(decimal));
                    reportProperties.Add(reportPropertyPower);

                    ReportProperty reportPropertyBrightness =
                        new ReportProperty(
                            deviceRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            5,
                            typeof(int), typeof(decimal));
                    reportProperties.Add(reportPropertyBrightness);

                    break;
                case HomematicDeviceActionRequestEnum.TurnOffRequest:

                    // Turn-off always reports OFF with brightness 0.
                    ReportProperty reportPropertyPowerOff =
                        new ReportProperty(
                            deviceRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            "OFF",
                            typeof(string), typeof(decimal));
                    reportProperties.Add(reportPropertyPowerOff);

                    ReportProperty reportPropertyBrightnessOff =
                        new ReportProperty(
                            deviceRequest,
                            AlexaSmartHomeInterface.BrightnessController,
                            "brightness",
                            0,
                            typeof(int), typeof(decimal));
                    reportProperties.Add(reportPropertyBrightnessOff);

                    break;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:

                    // Here the fourth argument is the ise id of the Level datapoint rather than a
                    // literal value. The converter casts the stored value to decimal, so the cast
                    // only succeeds if SetIseValueFromString stores a boxed decimal. Any level
                    // above 0 maps to ON.
                    ReportProperty reportPropertyPowerLevel = new ReportProperty(
                        deviceRequest,
                        AlexaSmartHomeInterface.PowerController,
                        "powerState",
                        this.DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level),
                        typeof(string), typeof(decimal),
                        o => ((decimal)o) > 0 ? "ON" : "OFF");
                    // Fills in the value from the action's new value string, and the converter
                    // above then maps it.
                    reportPropertyPowerLevel.SetIseValueFromString(newValue);
                    reportProperties.Add(reportPropertyPowerLevel);

                    // Convert.ToInt32 on a decimal rounds to the nearest even integer. A level of
                    // 0.125 gives 12.5, which becomes 12, and 0.135 gives 13.5, which becomes 14.
                    ReportProperty reportPropertyBrightnessLevel = new ReportProperty(
                        deviceRequest,
                        AlexaSmartHomeInterface.BrightnessController,
                        "brightness",
                        this.DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level),
                        typeof(int), typeof(decimal),
                        (o) => Convert.ToInt32((decimal)o * 100));
                    reportPropertyBrightnessLevel.SetIseValueFromString(newValue);
                    reportProperties.Add(reportPropertyBrightnessLevel);

                    break;
                // Channel and color requests fall through and return the empty list.
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                default:
                    break;
            }

            return reportProperties;
        }

        /// <summary>
        /// Returns the first matching datapoint on a Dimmer channel whose IseId is above 0. A
        /// channel without such a datapoint yields null, and the lifted comparison on null is
        /// false, so that channel is skipped. The result is null when no channel matches.
        /// </summary>
        private Datapoint FirstDatapointOfType(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            return deviceChannels
                   .Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer)
                   .Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType))
                   .FirstOrDefault(dp => dp?.IseId > 0);
        }

        /// <summary>
        /// Builds one OperatableChannel per Dimmer channel that has a Level datapoint. Order
        /// follows deviceChannels.
        /// </summary>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            List<OperatableChannel> operatableChannels = new List<OperatableChannel>();

            // The low-battery datapoint is searched across all channels of every type, and the
            // first match wins. When it is missing, lowBatIseId is 0.
            Datapoint datapointLowbat = deviceChannels
                                       .SelectMany(dc => dc.Datapoints)
                                       .FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            int lowBatIseId = datapointLowbat?.IseId ?? 0;

            deviceChannels
            .Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer)
            .ToList()
            .ForEach(dc =>
            {
                // Chooses the turn-on target. The code looks for OldLevel when WithoutOldLevel is
                // false, and for Level otherwise.
                Datapoint datapointOldLevel = !this.WithoutOldLevel ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.OldLevel) : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
                Datapoint datapointOperation = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
                // Returning inside the ForEach lambda skips only this channel, so a channel
                // without Level gets no operatable channel.
                if(datapointOperation == null)
                {
                    return;
                }
                int operationIseId = datapointOperation.IseId;
                // Without an OldLevel datapoint, turn-on falls back to the Level ise id.
                int oldLevelIseId = datapointOldLevel?.IseId ?? operationIseId;

                // queryOnOffState gets an ise id but is not in Actions. The action list and its id
                // mapping are kept separately, and the custom sequences below extend both.
                OperatableChannel operatableChannel = new OperatableChannel()
                {
                    IgnoreChannel = dc.IgnoreChannel,
                    ChannelIseId = dc.IseId,
                    Device = dc.Device,
                    ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                    FriendlyName = dc.Name,
                    FriendlyDescription = $"Gerät: {dc.Name}",
                    Actions = new List<OperationDatapointNameEnum>
                    {
                        OperationDatapointNameEnum.turnOn,
                        OperationDatapointNameEnum.turnOff,
                        OperationDatapointNameEnum.setPercentage,
                        OperationDatapointNameEnum.incrementPercentage,
                        OperationDatapointNameEnum.decrementPercentage
                    },
                    OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>
                    {
                        { OperationDatapointNameEnum.turnOn, this.WithoutOldLevel ? operationIseId : oldLevelIseId },
                        { OperationDatapointNameEnum.turnOff, operationIseId },
                        { OperationDatapointNameEnum.setPercentage, operationIseId },
                        { OperationDatapointNameEnum.incrementPercentage, operationIseId },
                        { OperationDatapointNameEnum.decrementPercentage, operationIseId },
                        { OperationDatapointNameEnum.queryOnOffState, operationIseId },
                    },
                    Scopes = dc.Scopes,
                    Rooms = dc.Rooms,
                    Trades = dc.Trades,
                    CustomCommandSequences = dc.CustomCommandSequences
                };

                // The lambda captures lowBatIseId, so resetting it to 0 persists across
                // iterations. The low-battery id is therefore attached only to the first
                // operatable channel created.
                if(lowBatIseId != 0)
                {
                    operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                    lowBatIseId = 0;
                }

                /*---------------------------------------*\
                | read all CustomSequences                |
                \*---------------------------------------*/
                foreach(CustomCommandSequence customCommandSequence in operatableChannel.CustomCommandSequences)
                {
                    // actions refers to the same list as operatableChannel.Actions, so the Add
                    // below changes the channel directly, and the Contains check prevents
                    // duplicates.
                    List<OperationDatapointNameEnum> actions = operatableChannel.Actions;
                    if(!actions.Contains(customCommandSequence.OriginalCommand))
                    {
                        actions.Add(customCommandSequence.OriginalCommand);
                    }

                    // TryAdd does not overwrite, so a command that is already mapped keeps its id.
                    // For example, a sequence on turnOn keeps the Level or OldLevel id, while an
                    // unmapped command gets -1.
                    operatableChannel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
                }


                // Each channel is added only after its custom sequences are merged, so the stored
                // actions and ids are complete.
                operatableChannels.Add(operatableChannel);
            });

            return operatableChannels;
        }
    }
}
