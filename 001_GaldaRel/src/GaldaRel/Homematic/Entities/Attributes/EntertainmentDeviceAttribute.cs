/*
 * Turns Homematic climate-control channels into entries that can be controlled and reported as a
 * TV-category entertainment device. Two flags choose which datapoints are used, and
 * HasSetpointOnly always wins over IsHomematicIp. GetOperatableChannels maps each complete
 * ClimateControl channel to datapoint IseIds for power, setpoint, boost and mode actions, then
 * adds temperature, humidity and low-battery readings. GetReportPropertiesOnAction uses the same
 * flag order to build the properties reported after an action: power state, target setpoint,
 * thermostat mode and temperature. Both methods resolve datapoints from the channel list passed
 * in, and the class keeps no state between calls except the two flags.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using Serilog;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Applied to fields, with IsHomematicIp and HasSetpointOnly set as named arguments. The
    /// overrides describe which requests the device accepts, the strings written for them, the
    /// value ranges, and the capability and category metadata used for the device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EntertainmentDeviceAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Selects the HmIP datapoint names (SetPointMode, SetPointTemperature, ControlMode). It
        /// only takes effect when HasSetpointOnly is false.
        /// </summary>
        public bool IsHomematicIp { get; set; }
        /// <summary>
        /// Takes precedence over IsHomematicIp in every selection. When set, a single Setpoint
        /// datapoint drives power and temperature, and no boost or mode datapoints are required or
        /// mapped.
        /// </summary>
        public bool HasSetpointOnly { get; set; }

        public override bool HandlesMultipleChannels => true;

        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        /// <summary>
        /// Querying, on/off and absolute, boost and stepwise temperature changes are accepted.
        /// Level-based operations are refused.
        /// </summary>
        public override bool CanQueryValue => true;
        public override bool CanTurnOn => true;
        public override bool CanTurnOff => true;
        public override bool CanTurnOnWithLevel => false;
        public override bool CanIncrementLevel => false;
        public override bool CanDecrementLevel => false;
        public override bool CanSetTemperature => true;
        public override bool CanBoostTemperature => true;
        public override bool CanIncrementTemperature => true;
        public override bool CanDecrementTemperature => true;

        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Degree;
        public override string TurnOnValue => "true";

        /// <summary>
        /// The auto and manual mode values are the same string, so the value alone cannot tell them
        /// apart. On HmIP devices both mode actions are also mapped to the same ControlMode
        /// datapoint in GetOperatableChannels.
        /// </summary>
        public override string AutoModeValue => "true";

        public override string ManuModeValue => "true";

        public override string TurnOffValue => "false";
        /// <summary>
        /// These three values are empty strings, unlike the "true"/"false" values used for on/off
        /// and modes.
        /// </summary>
        public override string TurnOnWithLevelValue => string.Empty;
        public override string SetTargetTemperatureValue => string.Empty;
        public override string SetPercentageValue => string.Empty;

        /// <summary>
        /// A single composite-format placeholder, so the requested value is passed through as the
        /// whole string.
        /// </summary>
        public override string SetColorTemperatureValue => "{0}";

        public override string SetColorValue => "{0}";

        /// <summary>
        /// No extra actions are produced for any action or channel list.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();

        /// <summary>
        /// Every request, including unlisted ones through the discard arm, returns zero. The arms
        /// only spell out which requests were considered.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            return deviceRequest switch
            {
                HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.TurnOnRequest or HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.ProActivelyReport or HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.SetPercentageRequest or HomematicDeviceActionRequestEnum.IncrementPercentageRequest or HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.SetColorTemperatureRequest or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest or
                        HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.Zero,
                HomematicDeviceActionRequestEnum.SetColorRequest => decimal.Zero,
                _ => decimal.Zero,
            };
        }

        /// <summary>
        /// Listed requests get an upper bound of one, and anything else falls to the discard arm
        /// and gets zero. For example, ChangeChannelRequest gives the range 0..1, while an unlisted
        /// request gives 0..0.
        /// </summary>
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            return deviceRequest switch
            {
                HomematicDeviceActionRequestEnum.TurnOnRequest or HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.One,
                HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest or HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest or
                        HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.One,
                HomematicDeviceActionRequestEnum.ProActivelyReport or HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.One,
                HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.One,
                HomematicDeviceActionRequestEnum.SetPercentageRequest or HomematicDeviceActionRequestEnum.IncrementPercentageRequest or HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.One,
                HomematicDeviceActionRequestEnum.SetColorTemperatureRequest or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest or
                        HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.One,
                HomematicDeviceActionRequestEnum.SetColorRequest => decimal.One,
                _ => decimal.Zero,
            };
        }

        public override string QueryOffStateValue => string.Empty;

        public override string Name => "Entertainment";

        /// <summary>
        /// A new list is built on every read, so callers may change the returned list without
        /// affecting later reads.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories =>
            new List<AlexaSmartHomeDeviceDisplayCategory>() { AlexaSmartHomeDeviceDisplayCategory.Tv };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories =>
            new List<AlexaSmartHomeApplianceCategory>() { AlexaSmartHomeApplianceCategory.Tv };

        /// <summary>
        /// Same filter as the loop in GetOperatableChannels, but without its datapoint checks. A
        /// channel counted as valid here can still yield no operatable channel there.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config) =>
            deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl && dc.Datapoints.Any()).ToList();

        /// <summary>
        /// Adds the PowerController, ThermostatController and TemperatureSensor interfaces to the
        /// defaults. These match the property names produced in GetReportPropertiesOnAction.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels) =>
            CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, capabilityNames: AlexaInterfaceCapabilityName.powerState),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ThermostatController, capabilityNames: AlexaInterfaceCapabilityName.targetSetpoint, AlexaInterfaceCapabilityName.thermostatMode),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.TemperatureSensor, capabilityNames: AlexaInterfaceCapabilityName.root));

        /// <summary>
        /// For on/off, setpoint changes, proactive reports and state queries this returns four
        /// properties: powerState, targetSetpoint, thermostatMode and temperature. Any other
        /// request returns an empty list.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            List<ReportProperty> reportProperties = new();

            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    // The datapoint chosen follows the same precedence as GetOperatableChannels:
                    // Setpoint, then SetPointTemperature on HmIP, then SetTemperature.
                    if (HasSetpointOnly)
                    {
                        // The converter unboxes to decimal, which throws InvalidCastException if
                        // the raw value is not a boxed decimal. For setpoint-only devices a value
                        // of 6 reports "OFF" and 6.5 reports "ON".
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Setpoint),
                            typeof(string),
                            typeof(decimal),
                            (o) => (decimal)o <= 6 ? "OFF" : "ON"
                        ));
                        // Wraps the raw setpoint in an anonymous object. For example, 21.5 becomes
                        // { value = 21.5, scale = "CELSIUS" }.
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Setpoint),
                            typeof(object),
                            typeof(decimal),
                            (o) => new { value = (decimal)o, scale = "CELSIUS" }
                        ));
                    }
                    else if (IsHomematicIp)
                    {
                        // On HmIP the power threshold is lower than for setpoint-only devices: 4.5
                        // reports "OFF" and 5 reports "ON".
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                            typeof(string),
                            typeof(decimal),
                            (o) => (decimal)o <= 4.5M ? "OFF" : "ON"
                        ));
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                            typeof(object),
                            typeof(decimal),
                            (o) => new { value = (decimal)o, scale = "CELSIUS" }
                        ));
                    }
                    else
                    {
                        // The classic branch reads SetTemperature but applies the same 4.5
                        // threshold as HmIP.
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.PowerController,
                            "powerState",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                            typeof(string),
                            typeof(decimal),
                            (o) => (decimal)o <= 4.5M ? "OFF" : "ON"
                        ));
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "targetSetpoint",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                            typeof(object),
                            typeof(decimal),
                            (o) => new { value = (decimal)o, scale = "CELSIUS" }
                        ));

                    }

                    //ThermostatMode
                    //Thermostat Mode does not exist in homematic when the device has only a setpoint
                    if (HasSetpointOnly)
                    {
                        // Here the literal mode string is passed where the other branches pass a
                        // datapoint IseId, and no converter is given.
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "thermostatMode",
                            "AUTO",
                            typeof(string),
                            typeof(int)
                        ));
                    }
                    else
                    {
                        // The converter unboxes the raw value as int. 0 reports "AUTO", and any
                        // other value, such as 1, reports "HEAT".
                        reportProperties.Add(new ReportProperty(
                            deviceAction.DeviceActionRequest,
                            AlexaSmartHomeInterface.ThermostatController,
                            "thermostatMode",
                            DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ControlMode),
                            typeof(string),
                            typeof(int),
                            (o) => ((int)o == 0 ? "AUTO" : "HEAT")));
                    }

                    // Reads ActualTemperature from the first ClimateControl or WeatherTransmit
                    // channel that has one. GetOperatableChannels instead uses one chosen channel
                    // and falls back to a Temperature datapoint.
                    reportProperties.Add(new ReportProperty(
                        deviceAction.DeviceActionRequest,
                        AlexaSmartHomeInterface.TemperatureSensor,
                        "temperature",
                        DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ActualTemperature),
                        typeof(object),
                        typeof(decimal),
                        (o) => new { value = (decimal)o, scale = "CELSIUS" }
                    ));
                    break;
                default: break;
            }
            return reportProperties;
        }
        /// <summary>
        /// Scans ClimateControl and WeatherTransmit channels in list order and returns the IseId of
        /// the first matching datapoint found. If none has that datapoint type, GetValueOrDefault
        /// yields 0.
        /// </summary>
        private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            // Select is lazy, so FirstOrDefault below stops at the first channel that has the
            // datapoint. Later channels are never inspected.
            var iseIds = deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl || dc.Type == DeviceChannelTypeEnum.WeatherTransmit).ToList().Select(dc =>
            {
                var iseId = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                return iseId?.IseId;
            });

            return iseIds.FirstOrDefault(iseId => iseId.HasValue).GetValueOrDefault();
        }

        /// <summary>
        /// Picks the channel that supplies temperature and humidity. Classic devices use the first
        /// WeatherTransmit channel with datapoints; HmIP devices use the first ClimateControl
        /// channel with datapoints. The result is null when nothing matches.
        /// </summary>
        private Channel GetWeatherTransmitChannel(IEnumerable<Channel> deviceChannels)
        {
            if (!IsHomematicIp)
            {
                return deviceChannels.FirstOrDefault(ccdc => ccdc.Type == DeviceChannelTypeEnum.WeatherTransmit && ccdc.Datapoints.Any());
            }
            else
            {
                return deviceChannels.FirstOrDefault(ccdc => ccdc.Type == DeviceChannelTypeEnum.ClimateControl && ccdc.Datapoints.Any());
            }
        }

        /// <summary>
        /// Returns one OperatableChannel for each ClimateControl channel that has all required
        /// datapoints. Incomplete channels are skipped without any error.
        /// </summary>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {

            var operatableChannels = new List<OperatableChannel>();

            // Searches the datapoints of every channel, not just climate channels, and keeps the
            // first LowBattery match.
            var lowBat = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            // Zero marks "no low-battery datapoint", so an IseId of 0 can never be mapped.
            int lowBatIseId = lowBat?.IseId ?? 0;

            // A return inside this lambda only skips the current channel, acting like continue.
            // The ForEach goes on with the next channel.
            deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl && dc.Datapoints.Any()).ToList().ForEach(dc =>
            {
                //TurnOn
                Datapoint turnOnDatapoint = this.HasSetpointOnly
                    ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointMode)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ComfortMode);

                //TurnOff
                Datapoint turnOffDatapoint = this.HasSetpointOnly
                    ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                // As with turnOn and turnOff above, each lookup checks HasSetpointOnly first, then
                // IsHomematicIp, then falls back to the classic datapoint names. For the three
                // temperature actions all branches resolve to the same datapoint as turnOff.
                Datapoint setTargetTemperatureDatapoint = this.HasSetpointOnly
                    ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                Datapoint incrementTargetTemperatureDatapoint = this.HasSetpointOnly
                    ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                Datapoint decrementTargetTemperatureDatapoint = this.HasSetpointOnly
                    ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Setpoint)
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);

                // Setpoint-only channels get null boost and mode datapoints. These are later
                // excluded from both the required check and the mapping.
                Datapoint boostDatapoint = this.HasSetpointOnly
                    ? null
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.BoostMode);

                // ModeAuto
                Datapoint modeAutoDatapoint = this.HasSetpointOnly 
                    ? null
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.AutoMode);

                //Manual
                Datapoint modeManualDatapoint = this.HasSetpointOnly
                    ? null
                    : this.IsHomematicIp
                        ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                        : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ManuMode);

                //ControlMode
                Datapoint controlModeDatapoint = this.HasSetpointOnly
                    ? null
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode);

                // All five basic datapoints must exist. If any is missing, the channel produces no
                // entry.
                if (turnOnDatapoint == null ||
                    turnOffDatapoint == null ||
                    setTargetTemperatureDatapoint == null ||
                    incrementTargetTemperatureDatapoint == null ||
                    decrementTargetTemperatureDatapoint == null)
                {
                    return;
                }

                // For full thermostats, boost, auto, manual and control-mode datapoints are
                // required too, so a channel without BoostMode is dropped entirely.
                if (!this.HasSetpointOnly)
                {
                    if (boostDatapoint == null ||
                        modeAutoDatapoint == null ||
                        modeManualDatapoint == null ||
                        controlModeDatapoint == null)
                    {
                        return;
                    }
                }

                // The five basic actions are listed in Actions and mapped to their datapoint
                // IseIds. The keys are distinct, so the initializer cannot throw on a duplicate
                // key.
                OperatableChannel operatableChannel = new()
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
                        { OperationDatapointNameEnum.turnOn, turnOnDatapoint.IseId },
                        { OperationDatapointNameEnum.turnOff, turnOffDatapoint.IseId },
                        { OperationDatapointNameEnum.setTargetTemperature, setTargetTemperatureDatapoint.IseId},
                        { OperationDatapointNameEnum.incrementTargetTemperature, incrementTargetTemperatureDatapoint.IseId},
                        { OperationDatapointNameEnum.decrementTargetTemperature, decrementTargetTemperatureDatapoint.IseId},
                    },

                    Scopes = dc.Scopes,
                    Rooms = dc.Rooms,
                    Trades = dc.Trades,
                    CustomCommandSequences = dc.CustomCommandSequences,
                };

                // Setpoint-only channels get no boost or mode entries. On HmIP, modeAuto,
                // modeManual and controlMode all map to the ControlMode IseId.
                if (!this.HasSetpointOnly)
                {
                    if (boostDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.boost, boostDatapoint.IseId);
                    }
                    if (modeAutoDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.modeAuto, modeAutoDatapoint.IseId);
                    }
                    if (modeManualDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.modeManual, modeManualDatapoint.IseId);
                    }
                    if (controlModeDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.controlMode, controlModeDatapoint.IseId);
                    }
                }

                // The low-battery IseId is attached to the first channel that passes the checks
                // above. For example, if channel A fails the required check and channel B passes,
                // B gets queryLowbat and A gets nothing.
                if (lowBatIseId != 0)
                {
                    operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                    // Clearing the IseId here means later channels in the same device do not also
                    // get queryLowbat.
                    lowBatIseId = 0;
                }

                // The search runs over the whole channel list, not the current channel, so every
                // entry built in this call gets the same temperature and humidity source.
                Channel weatherTransmitChannel = GetWeatherTransmitChannel(deviceChannels);

                if (weatherTransmitChannel != null)
                {
                    // ActualTemperature is preferred. Temperature is the fallback, and if neither
                    // exists, getTemperature is simply not mapped.
                    Datapoint temperatureDatapoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ActualTemperature);
                    if (temperatureDatapoint == null)
                    {
                        temperatureDatapoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Temperature);
                    }

                    if (temperatureDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.getTemperature, temperatureDatapoint.IseId);
                    }

                    // Humidity uses the same preference: ActualHumidity first, then Humidity, else
                    // no getHumidity mapping.
                    Datapoint humidityDatapoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ActualHumidity);
                    if (humidityDatapoint == null)
                    {
                        humidityDatapoint = weatherTransmitChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Humidity);
                    }

                    if (humidityDatapoint != null)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.getHumidity, humidityDatapoint.IseId);
                    }
                }

                // update the action list to add the custom commands
                foreach (CustomCommandSequence ccs in operatableChannel.CustomCommandSequences)
                {
                    // This changes the entry's own Actions list. The Contains check keeps a custom
                    // command from being listed twice.
                    List<OperationDatapointNameEnum> actions = operatableChannel.Actions;
                    if (!actions.Contains(ccs.OriginalCommand))
                    {
                        actions.Add(ccs.OriginalCommand);
                    }

                    // TryAdd leaves an existing mapping untouched. If OriginalCommand is already,
                    // say, turnOn, the real IseId stays, and only commands with no mapping get the
                    // -1.
                    operatableChannel.OperationDatapointIseIds.TryAdd(ccs.OriginalCommand, -1); // set it to -1, will be replaced later on
                }

                // Only entries that passed both required checks reach this point.
                operatableChannels.Add(operatableChannel);
            });

            // An empty list results when there are no ClimateControl channels with datapoints, or
            // when none is complete.
            return operatableChannels;
        }

        /// <summary>
        /// No additional actions are offered for any device action.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction) =>
            Enumerable.Empty<(HomematicDeviceActionEnum actionValue, HomematicDeviceActionValueType valueType)>();

        /// <summary>
        /// Returns the value unchanged for every value type.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => 
            valueToFormat;
    }
}
