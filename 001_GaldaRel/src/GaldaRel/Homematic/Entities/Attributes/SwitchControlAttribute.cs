/*
 * Describes a wall-switch device for the Alexa smart-home bridge as a field attribute whose
 * overrides state which commands the device supports, what values are written and which Alexa
 * capabilities and categories it exposes. Power on and off are the supported commands, and the
 * level, temperature, boost, colour and percentage flags are false. GetOperatableChannels turns
 * every key-type channel into its own operatable channel with on, off, press-short, press-long and
 * low-battery datapoints plus custom command sequences, matching the filter in GetValidChannels.
 * After an on or off action, GetReportPropertiesOnAction supplies the powerState value to report
 * back.
 */
namespace GaldaRel.Homematic.Entities.Attributes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GaldaRel.Enums;
    using GaldaRel.Homematic.Entities.Attributes.Base;
    using GaldaRel.Homematic.Enums;
    using GaldaRel.Models;
    using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
    using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
    using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
    using static GaldaRel.Controllers.AlexaStringExtensions;

    /// <summary>
    /// AttributeUsage limits this attribute to fields, so it cannot be placed on classes or
    /// properties.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Field)]
    public class SwitchControlAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// True because GetOperatableChannels produces a separate operatable channel for every key
        /// channel of the device.
        /// </summary>
        public override bool HandlesMultipleChannels => true;

        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        public override bool CanQueryValue => true;

        public override bool CanTurnOn => true;
        public override bool CanTurnOff => true;

        //not supported
        public override bool CanTurnOnWithLevel => false;
        public override bool CanIncrementLevel => false;
        public override bool CanDecrementLevel => false;

        //not supported
        public override bool CanSetTemperature => false;
        public override bool CanIncrementTemperature => false;
        public override bool CanDecrementTemperature => false;

        //not supported
        public override bool CanBoostTemperature => false;

        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.None;

        /// <summary>
        /// On and off both write "true" because GetOperatableChannels maps both commands to the
        /// same press-short datapoint, so either command sends one identical value.
        /// </summary>
        public override string TurnOnValue => "true";

        public override string AutoModeValue => string.Empty;

        public override string ManuModeValue => string.Empty;

        public override string TurnOffValue => "true";

        public override string TurnOnWithLevelValue => "";

        public override string SetTargetTemperatureValue => "";

        public override string SetPercentageValue => "";

        /// <summary>
        /// '{0}' is a composite-format placeholder, so formatting a value with it yields that value
        /// unchanged.
        /// </summary>
        public override string SetColorTemperatureValue => "{0}";

        public override string SetColorValue => "{0}";

        /// <summary>
        /// Every request type, including unlisted ones through the default label, yields zero as
        /// the lower bound.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch (deviceRequest)
            {
                // adjust temperature
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return decimal.Zero;

                // power on
                default:
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    // power off
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    //internal request
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return decimal.Zero;

                //set percentage request
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return decimal.Zero;

                //Color temperature
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return decimal.Zero;

                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return decimal.Zero;
            }
        }
        /// <summary>
        /// Power, temperature, internal and percentage requests get an upper bound of one, which
        /// gives a 0..1 range together with MinimumValue. Colour-temperature, colour and any
        /// unlisted request get zero, so their range collapses to 0..0.
        /// </summary>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch (deviceRequest)
            {
                // power on
                case HomematicDeviceActionRequestEnum.TurnOnRequest:

                    // power off
                case HomematicDeviceActionRequestEnum.TurnOffRequest:

                    // adjust temperature
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    //internal request
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return decimal.One;

                //set percentage request
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return decimal.One;

                //Color temperature
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    return decimal.Zero;

                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    return decimal.Zero;

                default:
                    return decimal.Zero;
            }
        }

        public override string QueryOffStateValue => "";

        public override string Name => "Wandschalter";

        /// <summary>
        /// A new list is built on each read, so a caller that modifies the returned list does not
        /// affect later reads.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new() { AlexaSmartHomeDeviceDisplayCategory.Switch };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new() { AlexaSmartHomeApplianceCategory.Switch };

        /// <summary>
        /// Ignores the channel list and returns the default capability set with a PowerController
        /// capability added, matching the on/off-only support above.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            return CapabilityFactory.DefaultCapabilities()
                .Include(CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, (IAlexaControllerConfiguration)null, true, true, new AlexaInterfaceCapabilityName[] { default }));
        }

        /// <summary>
        /// A switch generates no follow-up actions, so an empty sequence is returned for every
        /// action.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <summary>
        /// Maps the executed request to the Alexa powerState property: TurnOnRequest reports ON,
        /// TurnOffRequest reports OFF, and any other request yields an empty list.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            var result = new List<ReportProperty>();

            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    result.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(string), typeof(string)));
                    break;
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    result.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(string), typeof(string)));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Keeps only key-type channels, the same filter that GetOperatableChannels iterates over,
        /// so both agree on which channels belong to the switch.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.Key).ToList();
        }

        /// <summary>
        /// The low-battery datapoint is looked up once across all channels of the device, not just
        /// key channels. Its ise id defaults to 0 when none exists, and 0 is treated as absent
        /// further down.
        /// </summary>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            //create operatable channels
            var operatableChannels = new List<OperatableChannel>();

            //get lowbat ise id
            var lowBatIseId = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery)?.IseId ?? 0;

            //iterate over key channels
            deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.Key).ToList().ForEach(dc =>
            {
                //create operatable channel
                var channel = new OperatableChannel()
                {
                    IgnoreChannel = dc.IgnoreChannel,
                    ChannelIseId = dc.IseId,
                    Device = dc.Device,
                    ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                    FriendlyName = dc.Name,
                    FriendlyDescription = "Gerät: " + dc.Name,
                    Actions = new()
                    {
                        OperationDatapointNameEnum.turnOn,
                        OperationDatapointNameEnum.turnOff
                    },
                    OperationDatapointIseIds = new(),
                    Scopes = dc.Scopes,
                    Rooms = dc.Rooms,
                    Trades = dc.Trades,
                    CustomCommandSequences = dc.CustomCommandSequences
                };

                //add datapoints
                var pressShortDatapointIseId = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.PressShort);
                // On and off both point at the press-short datapoint, which is also exposed under
                // its own pressShort name. A key channel without a press-short datapoint gets none
                // of these three entries.
                if (pressShortDatapointIseId != null)
                {
                    // The dictionary is new for each channel and these keys are distinct, so Add
                    // cannot hit a duplicate key here.
                    channel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.turnOn, pressShortDatapointIseId.IseId);
                    channel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.turnOff, pressShortDatapointIseId.IseId);
                    channel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.pressShort, pressShortDatapointIseId.IseId);
                }

                var pressLongDatapointIseId = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.PressLong);
                if (pressLongDatapointIseId != null)
                {
                    channel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.pressLong, pressLongDatapointIseId.IseId);
                }

                // The device-wide low-battery datapoint is attached to one channel only. The first
                // key channel in list order takes the id, and the reset to 0 skips it for the
                // rest. With three key channels and a low-battery datapoint, only the first gets
                // queryLowbat.
                if (lowBatIseId != 0)
                {
                    channel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                    lowBatIseId = 0;
                }

                //add custom command sequences
                foreach (var customCommandSequence in channel.CustomCommandSequences)
                {
                    // actions refers to channel.Actions itself, so adding to it extends the
                    // channel's own action list.
                    var actions = channel.Actions;
                    // The Contains check keeps each command once, so a sequence whose original
                    // command is turnOn does not add a second turnOn.
                    if (!actions.Contains(customCommandSequence.OriginalCommand))
                    {
                        actions.Add(customCommandSequence.OriginalCommand);
                    }

                    // TryAdd keeps an existing mapping, so turnOn stays on the press-short
                    // datapoint. A command that has no datapoint yet gets -1 as its ise id.
                    channel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
                }

                operatableChannels.Add(channel);
            });

            // Returns one entry per key channel, in the order the channels appear, or an empty
            // list when the device has no key channels.
            return operatableChannels;
        }

        /// <summary>
        /// A switch adds no extra action and value-type pairs for any device action.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)>();
        }

        /// <summary>
        /// Values are passed through unformatted for every value type.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
        {
            return valueToFormat;
        }
    }
}
