using DALDANEX.Amazon.Alexa.Models.AlexaScheme;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;

using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Represents the <see cref="HomematicPropertyAttribute"/> for an extended thermostat.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ExtendedThermostatAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Gets/sets the flag indicating whether the thermostat is a homematic IP thermostat.
        /// </summary>
        public bool IsHomematicIp { get; set; }

        /// <summary>
        /// Gets/sets the flag indicating whether the thermostat has the setpoint only.
        /// </summary>
        public bool HasSetpointOnly { get; set; }

        /// <summary>
        /// Gets the flag indicating whether this device handles multiple channels.
        /// </summary>
        public override bool HandlesMultipleChannels => true;

        /// <summary>
        /// Gets the thermostate device type value.
        /// </summary>
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.RoomThermostate;

        /// <summary>
        /// Gets the flag indicating whether the device can be operated if there is a query request.
        /// </summary>
        public override bool CanQueryValue => true;

        /// <summary>
        /// Gets the flag indicating whether the device can be turned on.
        /// </summary>
        public override bool CanTurnOn => true;

        /// <summary>
        /// Gets the flag indicating whether the device can be turned off.
        /// </summary>
        public override bool CanTurnOff => true;

        /// <summary>
        /// Gets the flag indicating whether the device can be turned on with a given level.
        /// </summary>
        public override bool CanTurnOnWithLevel => false;

        /// <summary>
        /// Gets the flag indicating whether the device can increment the level.
        /// </summary>
        public override bool CanIncrementLevel => false;

        /// <summary>
        /// Gets the flag indicating whether the device can decrement the level.
        /// </summary>
        public override bool CanDecrementLevel => false;

        /// <summary>
        /// Gets the flag indicating whether the device can set the temperature.
        /// </summary>
        public override bool CanSetTemperature => true;

        /// <summary>
        /// Gets the flag indicating whether the device can boost the temperature.
        /// </summary>
        public override bool CanBoostTemperature => true;

        /// <summary>
        /// Gets the flag indicating whether the device can increment the temperature.
        /// </summary>
        public override bool CanIncrementTemperature => true;

        /// <summary>
        /// Gets the flag indicating whether the device can decrement the temperature.
        /// </summary>
        public override bool CanDecrementTemperature => true;

        /// <summary>
        /// Gets the value for operating the device level.
        /// </summary>
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Degree;

        /// <summary>
        /// Gets the value for turning on the device.
        /// </summary>
        public override string TurnOnValue => IsHomematicIp ? "1" : "true";

        /// <summary>
        /// Gets the value for setting the thermostat to auto mode.
        /// </summary>
        public override string AutoModeValue => IsHomematicIp ? "0" : "true";

        /// <summary>
        /// Gets the value the thermostat to manu mode.
        /// </summary>
        public override string ManuModeValue => IsHomematicIp ? "1" : "true";

        /// <summary>
        /// Gets the value for turning off the device.
        /// </summary>
        public override string TurnOffValue => !this.HasSetpointOnly ? "4.5" : "6.0";

        /// <summary>
        /// Gets the value for turning on the device with a given level..
        /// </summary>
        public override string TurnOnWithLevelValue => string.Empty;

        /// <summary>
        /// Gets the value template for setting the target temperature value (Room thermostats only).
        /// </summary>
        public override string SetTargetTemperatureValue => "{0}";
        
        /// <summary>
        /// Gets the value template for setting the percentage value.
        /// </summary>
        public override string SetPercentageValue => "{0}";

        /// <summary>
        /// Gets the value template for setting the color temperature value (Only used for light based devices).
        /// </summary>
        public override string SetColorTemperatureValue => "{0}";

        /// <summary>
        /// Gets the value template for setting the color value (Only used for light based devices).
        /// </summary>
        public override string SetColorValue => "{0}";

        /// <summary>
        /// Gets the minimum value for a given device action request.
        /// </summary>
        /// <param name="deviceRequest"></param>
        /// <returns></returns>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
        {
            HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest or
                HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest or
                HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => !this.HasSetpointOnly ? 4.5m : 6m,

            HomematicDeviceActionRequestEnum.TurnOnRequest or
                HomematicDeviceActionRequestEnum.TurnOffRequest or
                HomematicDeviceActionRequestEnum.ProActivelyReport or
                HomematicDeviceActionRequestEnum.QueryStateRequest or
                HomematicDeviceActionRequestEnum.ChangeChannelRequest => 0m,

            HomematicDeviceActionRequestEnum.SetPercentageRequest or
                HomematicDeviceActionRequestEnum.IncrementPercentageRequest or
                HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 0m,

            HomematicDeviceActionRequestEnum.SetColorTemperatureRequest or
                HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest or
                HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 0m,

            HomematicDeviceActionRequestEnum.SetColorRequest => 0m,

            _ => 0m
        };

        /// <summary>
        /// Gets the maximum value for a given device action request.
        /// </summary>
        /// <param name="deviceRequest"></param>
        /// <returns></returns>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
        {
            HomematicDeviceActionRequestEnum.TurnOnRequest or
                HomematicDeviceActionRequestEnum.TurnOffRequest or
                HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest or
                HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest or
                HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest or
                HomematicDeviceActionRequestEnum.ProActivelyReport or
                HomematicDeviceActionRequestEnum.QueryStateRequest or
                HomematicDeviceActionRequestEnum.ChangeChannelRequest => 30,

            HomematicDeviceActionRequestEnum.SetPercentageRequest or
                HomematicDeviceActionRequestEnum.IncrementPercentageRequest or
                HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 30m,

            HomematicDeviceActionRequestEnum.SetColorTemperatureRequest or
                HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest or
                HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 0m,

            HomematicDeviceActionRequestEnum.SetColorRequest => 0m,

            _ => 0m
        };

        /// <summary>
        /// Gets the value to query if the device is set to off.
        /// </summary>
        public override string QueryOffStateValue => "";

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public override string Name => "Raumthermostat";

        /// <summary>
        /// Gets a list of display categories for this device..
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new()
        {
            AlexaSmartHomeDeviceDisplayCategory.Thermostat
        };

        /// <summary>
        /// Gets a list of appliance categories for this device.
        /// </summary>
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new()
        {
            AlexaSmartHomeApplianceCategory.Thermostat
        }; 

        /// <summary>
        /// Gets a list of valid channels for this device.
        /// Some device have multiple channels with identical channel types but with different data point types.
        /// The valid channel kann filter the channel with the wrong data point types.
        /// </summary>
        /// <param name="deviceChannels"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // This uses the same filter as GetOperatableChannels, but without the datapoint
            // checks, so a channel can be valid here and still be skipped there.
            return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl && dc.Datapoints.Any()).ToList();
        }

        /// <summary>
        /// Returns a list with additional device actions to the current device action.
        /// Example of a result:  'empty' because there will no additional device action.
        /// </summary>
        /// <param name="deviceAction"></param>
        /// <param name="deviceChannels"></param>
        /// <returns></returns>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
            => Enumerable.Empty<AdditionalDeviceAction>();

        /// <summary>
        /// Gets the Alexa capabilities for the given channel.
        /// </summary>
        /// <param name="operatableChannels"></param>
        /// <returns></returns>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            // The thermostatMode reports built below only ever produce AUTO or HEAT.
            var configuration = new ThermostatDeviceConfiguration
            {
                SupportedModes = new List<string>() { "AUTO", "ECO", "OFF", "HEAT" }
            };

            // The three interfaces match the properties built in GetReportPropertiesOnAction:
            // powerState, targetSetpoint with thermostatMode, and temperature.
            return CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ThermostatController, configuration, true, true,
                    AlexaInterfaceCapabilityName.state, AlexaInterfaceCapabilityName.targetSetpoint),

                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true,
                    AlexaInterfaceCapabilityName.powerState),

                CapabilityFactory.Capability(AlexaSmartHomeInterface.TemperatureSensor, null, true, true,
                    AlexaInterfaceCapabilityName.temperature)
            );
        }

        /// <summary>
        /// Gets a list of report properties.
        /// </summary>
        /// <param name="deviceAction"></param>
        /// <param name="deviceChannels"></param>
        /// <param name="eventBase"></param>
        /// <returns></returns>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            // This is returned empty for request types the switch does not list.
            var properties = new List<ReportProperty>();
            // Any other request, such as ChangeChannel, percentage or color requests, adds
            // nothing, and an empty list is returned.
            switch (deviceAction.DeviceActionRequest)
            {
                // All these request types share one branch and build the same set of properties.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:

                    // Turn the thermostat off by setting the target temperature to 4.5 for 
                    // non extended (*not* Super 19) and 6.0 for Super-19 thermostats
                    // Source: RPC.xml - Part3 - Heating_Climate_Control_Transceive.xml - HM-CC-RT-DN - CLIMATECONTROL_REGULATOR

                    if (HasSetpointOnly)
                    {
                        // Extended Thermostat (Super-19)
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                                AlexaSmartHomeInterface.PowerController,
                                "powerState",
                                DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Setpoint),
                                typeof(string), typeof(decimal),
                                v => (decimal)v <= 6 ? "OFF" : "ON"));

                        // targetSetpoint reads the same Setpoint datapoint as powerState. For
                        // example, 21.5 is reported as { value = 21.5, scale = "CELSIUS" } with
                        // powerState ON, and 6.0 gives OFF, which matches TurnOffValue.
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Setpoint),
                            typeof(object), typeof(decimal),
                            v => new { value = (decimal)v, scale = "CELSIUS" }));
                    }
                    else if (IsHomematicIp)
                    {
                        // HmIP thermostat.
                        // HmIP Wandthermostat (HMIP-WTH) always report a 4.5 as MIN value instead of 0.0
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                              AlexaSmartHomeInterface.PowerController,
                              "powerState",
                              DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                              typeof(string), typeof(decimal),
                              v => (decimal)v <= 4.5m ? "OFF" : "ON"));

                        // targetSetpoint and powerState read the same SetPointTemperature
                        // datapoint. A value of 4.5 reports OFF, and 5.0 reports ON.
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                            typeof(object), typeof(decimal),
                            v => new { value = (decimal)v, scale = "CELSIUS" }));
                    }
                    else
                    {
                        // Regular thermostat.
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                              AlexaSmartHomeInterface.PowerController,
                              "powerState",
                              DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                              typeof(string), typeof(decimal),
                              v => (decimal)v <= 4.5m ? "OFF" : "ON"));

                        // targetSetpoint and powerState read the same SetTemperature datapoint,
                        // with the same 4.5 threshold as HmIP.
                        properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                            typeof(object), typeof(decimal),
                            v => new { value = (decimal)v, scale = "CELSIUS" }));
                    }

                    // If command LEVEL is also invoked by Alexa at the same time, then do not add the thermostat mode as additional property.
                    // This would cause the event to fail because the already set boost mode would be turned off. 
                    // We are only interested in the LEVEL object.

                    if (!"SET_TEMPERATURE".Equals(eventBase) && !"LEVEL".Equals(eventBase))
                    {
                        // Super-19 thermostats don't have any flags or other settings to check if Auto mode is on or off
                        if (HasSetpointOnly)
                        {
                            // No datapoint is read here. The constant "AUTO" is passed where the
                            // other branches pass a datapoint id, and no converter is given, so
                            // setpoint-only thermostats always report AUTO.
                            properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "thermostatMode",
                            "AUTO",
                            typeof(string), typeof(int)));
                        }
                        else if (IsHomematicIp)
                        {
                            // HmIP thermostat contains the ControlMode flag (0 = Auto, 1 = Manu, 2 = Holiday).
                            properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                                AlexaSmartHomeInterface.ThermostatController,
                                "thermostatMode",
                                DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointMode),
                                typeof(string), typeof(int),
                                v => (int)v == 0 ? "AUTO" : "HEAT"));

                        }
                        else
                        {
                            // Regular thermostat contains only the ControlMode flag (0 = Manu, 1 = Auto, 2 = Boost).
                            properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                                AlexaSmartHomeInterface.ThermostatController,
                                "thermostatMode",
                                DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ControlMode),
                                typeof(string), typeof(int),
                                v => (int)v == 0 ? "AUTO" : "HEAT"));
                        }
                    }

                    // Current temperature to adjust the slider in the Alexa app
                    properties.Add(new ReportProperty(deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.TemperatureSensor,
                            "temperature",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ActualTemperature),
                            typeof(object), typeof(decimal),
                            v => new { value = (decimal)v, scale = "CELSIUS" }));

                    // The TemperatureSensor property is added in every branch above, whatever
                    // eventBase is.
                    break;
            }
            // The list has four properties, or three when eventBase is SET_TEMPERATURE or LEVEL.
            return properties;
        }

        #region local helpers

        /// <summary>
        /// This returns 0 when no ClimateControl or WeatherTransmit channel has a datapoint of the
        /// given type.
        /// </summary>
        private int DeviceChannelIseId(
            IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            // The channel filter is materialized once, but the Select stays lazy. FirstOrDefault
            // below stops at the first channel that has the datapoint, so channel order decides
            // which id is used when several channels carry the same type.
            var iseIds = deviceChannels
                .Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl || dc.Type == DeviceChannelTypeEnum.WeatherTransmit)
                .ToList()
                .Select(dc =>
                {
                    // The null-conditional turns the IseId into int?, which is null only when this
                    // channel lacks the datapoint.
                    var temperatureDataPoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                    return temperatureDataPoint?.IseId;
                });

            // A channel with no datapoint of the requested type yields null and is passed over. If
            // no ClimateControl or WeatherTransmit channel has that type, GetValueOrDefault
            // returns 0, and the report property is built with id 0.
            return iseIds.FirstOrDefault(iseId => iseId.HasValue).GetValueOrDefault();
        }

        /// <summary>
        /// HmIP thermostats read weather data from the first ClimateControl channel with
        /// datapoints. Others read it from the first WeatherTransmit channel with datapoints. The
        /// result depends only on deviceChannels, so every operatable channel of a device gets the
        /// same ids.
        /// </summary>
        private Channel GetWeatherTransmitChannel(IEnumerable<Channel> deviceChannels)
        {
            // All weather transmit data can be read on the first channel in HmIP Wandthermostat (HMIP-WTH)
            // Read current weather transmit data on weather transmit channel 6
            return IsHomematicIp
                ? deviceChannels.FirstOrDefault(ccdc => ccdc.Type == DeviceChannelTypeEnum.ClimateControl && ccdc.Datapoints.Any())
                : deviceChannels.FirstOrDefault(ccdc => ccdc.Type == DeviceChannelTypeEnum.WeatherTransmit && ccdc.Datapoints.Any());
        }
        #endregion local helpers

        /// <summary>
        /// Gets a list of operatable channels.
        /// </summary>
        /// <param name="deviceChannels"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Channels are appended in the order of deviceChannels.
            var operatableChannels = new List<OperatableChannel>();

            // The first LowBattery datapoint across all channels is used, in channel order.
            var lowBatDataPoint = deviceChannels
                .SelectMany(dc => dc.Datapoints)
                .FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);

            // 0 stands for "no low-battery datapoint". The search above runs over every channel of
            // the device, not only ClimateControl channels.
            var lowBatIseId = lowBatDataPoint?.IseId ?? 0;

            // Each ClimateControl channel with datapoints yields at most one operatable channel. A
            // return inside the lambda skips only the current channel.
            deviceChannels
                .Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl && dc.Datapoints.Any())
                .ToList()
                .ForEach(dc =>
                {
                    // For HmIP, turnOn maps to the SetPointMode datapoint, while turnOff maps to
                    // the temperature datapoint. Turning off is done by writing TurnOffValue (4.5,
                    // or 6.0 for setpoint-only) as the target temperature.
                    var turnOnDataPoint = HasSetpointOnly
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointMode)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ComfortMode);

                    // turnOff, setTargetTemperature, incrementTargetTemperature and
                    // decrementTargetTemperature always resolve to the same datapoint, so their
                    // ids in the dictionary are equal.
                    var turnOffDataPoint = HasSetpointOnly
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                    // This datapoint is also required by the null check below.
                    var setTargetTempDataPoint = HasSetpointOnly
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                    // Increment uses the same datapoint as set target; the step is applied
                    // elsewhere.
                    var incrementDataPoint = HasSetpointOnly
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                    // Decrement uses the same datapoint as set target.
                    var decrementDataPoint = HasSetpointOnly
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                    // Setpoint-only thermostats have no boost datapoint; null here makes the mode
                    // check below and the boost entry do nothing for them.
                    var boostDataPoint = HasSetpointOnly
                        ? null
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.BoostMode);

                    // On HmIP, auto and manual mode share the ControlMode datapoint and differ
                    // only by the value written: AutoModeValue "0", ManuModeValue "1". Other
                    // thermostats have separate AutoMode and ManuMode datapoints, and "true" is
                    // written to each.
                    var autoModeDataPoint = HasSetpointOnly
                        ? null
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.AutoMode);

                    // Manual mode is null for setpoint-only thermostats, like auto mode.
                    var manualModeDataPoint = HasSetpointOnly
                        ? null
                        : IsHomematicIp
                            ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                            : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ManuMode);

                    // Both HmIP and regular thermostats map controlMode to the ControlMode
                    // datapoint, so on HmIP modeAuto, modeManual and controlMode share one id.
                    var controlModeDataPoint = HasSetpointOnly
                        ? null
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode);


                    // If any datapoint needed for the five base actions is missing, this channel
                    // is skipped without a log. For setpoint-only thermostats all five resolve to
                    // the same Setpoint datapoint, so that one datapoint is the only requirement.
                    if (setTargetTempDataPoint == null || turnOffDataPoint == null
                        || turnOnDataPoint == null || incrementDataPoint == null
                        || decrementDataPoint == null)
                    {
                        // Returning here skips only this channel; the ForEach continues with the
                        // next one.
                        return;
                    }

                    // For every thermostat except the setpoint-only kind, all four mode datapoints
                    // must exist or the channel is skipped. This is stricter than the
                    // five-datapoint check above.
                    if (!HasSetpointOnly && (!HasSetpointOnly && (boostDataPoint == null || autoModeDataPoint == null
                        || manualModeDataPoint == null || controlModeDataPoint == null)))
                    {
                        // Returning here also skips only this channel.
                        return;
                    }

                    // ApplianceId falls back to an empty string when the channel has no address.
                    var opertableChannel = new OperatableChannel
                    {
                        IgnoreChannel = dc.IgnoreChannel,
                        ChannelIseId = dc.IseId,
                        Device = dc.Device,
                        ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                        FriendlyName = dc.Name,
                        FriendlyDescription = $"Gerät: {dc.Name}",
                        Actions = new List<OperationDatapointNameEnum>()
                        {
                            OperationDatapointNameEnum.turnOn,
                            OperationDatapointNameEnum.turnOff,
                            OperationDatapointNameEnum.setTargetTemperature,
                            OperationDatapointNameEnum.incrementTargetTemperature,
                            OperationDatapointNameEnum.decrementTargetTemperature
                        },
                        OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>()
                        {
                            { OperationDatapointNameEnum.turnOn, turnOnDataPoint.IseId },
                            { OperationDatapointNameEnum.turnOff, turnOffDataPoint.IseId },
                            { OperationDatapointNameEnum.setTargetTemperature, setTargetTempDataPoint.IseId },
                            { OperationDatapointNameEnum.incrementTargetTemperature, incrementDataPoint.IseId },
                            { OperationDatapointNameEnum.decrementTargetTemperature, decrementDataPoint.IseId },
                        },
                        Scopes = dc.Scopes,
                        Rooms = dc.Rooms,
                        Trades = dc.Trades,
                        CustomCommandSequences = dc.CustomCommandSequences
                    };

                    // Setpoint-only thermostats get no boost or mode entries, so the dictionary
                    // holds only the five base actions plus any battery, weather and custom
                    // entries.
                    if (!HasSetpointOnly)
                    {
                        if (boostDataPoint != null)
                        {
                            // Dictionary.Add throws on a duplicate key. Each key here is added at
                            // most once to a dictionary freshly built above.
                            opertableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.boost, boostDataPoint.IseId);
                        }
                        if (autoModeDataPoint != null)
                        {
                            // Only reached for thermostats that are not setpoint-only. On HmIP
                            // this id is the ControlMode datapoint.
                            opertableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.modeAuto, autoModeDataPoint.IseId);
                        }
                        if (manualModeDataPoint != null)
                        {
                            // On HmIP this id is the same ControlMode datapoint as modeAuto.
                            opertableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.modeManual, manualModeDataPoint.IseId);
                        }
                        if (controlModeDataPoint != null)
                        {
                            // This entry is independent of the modeAuto and modeManual entries,
                            // though on HmIP all three can share one id.
                            opertableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.controlMode, controlModeDataPoint.IseId);
                        }
                    }

                    // Add low batterie voltage if found
                    if (lowBatIseId != 0)
                    {
                        // Add only to the first channel where the battery is read, for all other channels do nothing
                        opertableChannel.OperationDatapointIseIds.Add(GaldaRel.Enums.OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                        // Zeroing the id here means only the first channel that gets this far
                        // receives queryLowbat. Channels skipped by the early returns above never
                        // reach this point, so they do not use it up.
                        lowBatIseId = 0;
                    }

                    // Add temperature humidity info
                    var weatherTransmitChannel = GetWeatherTransmitChannel(deviceChannels);
                    // GetWeatherTransmitChannel returns null when no matching channel has
                    // datapoints. The channel then gets no temperature or humidity entries.
                    if (weatherTransmitChannel != null)
                    {
                        // ActualTemperature is preferred; Temperature is only the fallback when a
                        // channel lacks it. If neither exists, no getTemperature entry is added.
                        var currentTempDataPoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ActualTemperature)
                                                   ?? weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Temperature);
                        if (currentTempDataPoint != null)
                        {
                            // The temperature id comes from the weather channel, which on non-HmIP
                            // thermostats is a different channel from dc.
                            opertableChannel.OperationDatapointIseIds.Add(GaldaRel.Enums.OperationDatapointNameEnum.getTemperature, currentTempDataPoint.IseId);
                        }

                        // Humidity follows the same rule: ActualHumidity first, then Humidity,
                        // otherwise no getHumidity entry.
                        var currentHumidityDataPoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ActualHumidity)
                                                       ?? weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Humidity);
                        if (currentHumidityDataPoint != null)
                        {
                            // getHumidity is keyed separately from getTemperature, so both Add
                            // calls can succeed on the same channel.
                            opertableChannel.OperationDatapointIseIds.Add(GaldaRel.Enums.OperationDatapointNameEnum.getHumidity, currentHumidityDataPoint.IseId);
                        }
                    }

                    // Add custom command sequences
                    foreach (CustomCommandSequence customCommandSequence in opertableChannel.CustomCommandSequences)
                    {
                        // This is the channel's own Actions list, not a copy, so adding to it
                        // changes the operatable channel directly.
                        var list = opertableChannel.Actions;
                        // The Contains check keeps Actions free of duplicates when a sequence
                        // repeats a built-in action or another sequence's command.
                        if (!list.Contains(customCommandSequence.OriginalCommand))
                        {
                            list.Add(customCommandSequence.OriginalCommand);
                        }
                        // TryAdd leaves an existing mapping in place, such as turnOn, and does not
                        // throw when two sequences share an OriginalCommand. A command with no
                        // mapping yet gets the id -1.
                        opertableChannel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
                    }
                    // The channel is added only after all datapoint ids and custom sequences are
                    // in place.
                    operatableChannels.Add(opertableChannel);
                });

            // The list is empty when no channel has all required datapoints.
            return operatableChannels;
        }

        #region Additional Device Actions

        /// <summary>
        /// Gets a list of additional device actions.
        /// </summary>
        /// <param name="deviceAction"></param>
        /// <returns></returns>
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
            => Enumerable.Empty<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)>();

        /// <summary>
        /// Returns the given value unchanged.
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="valueToFormat"></param>
        /// <returns></returns>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => valueToFormat;

        #endregion Additional Device Actions
    }
}
