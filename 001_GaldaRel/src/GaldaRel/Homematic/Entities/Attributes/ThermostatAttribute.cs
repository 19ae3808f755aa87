/*
 * Describes a heating thermostat on a Homematic gateway and turns voice-assistant thermostat
 * requests into Homematic datapoint writes. The IsHomematicIp flag switches every datapoint choice
 * between two layouts: HmIP devices have one set-point temperature and one control-mode datapoint,
 * while classic devices have a set temperature plus separate auto, manual, comfort and lowering
 * datapoints. GetOperatableChannels builds on GetValidChannels to collect each climate channel's
 * datapoint ids, and GetCapabilities advertises the thermostat, power and temperature-sensor
 * interfaces. AdditionalDeviceActions turns each request into ordered (iseId, value) writes
 * through ModeAndTemperature and its two builders, reading current values from the gateway's
 * DeviceStateList under the configured user name. GetReportPropertiesOnAction states which
 * datapoints are reported back and how their raw values are converted.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using Newtonsoft.Json.Linq;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using System.Globalization;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// The attribute can only be applied to fields; one instance describes a whole thermostat
    /// device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ThermostatAttribute : HomematicPropertyAttribute
    {
        /// <summary>
        /// Selects the HmIP datapoint layout instead of the classic one; it is read on every call,
        /// so changing it changes all later lookups and written values.
        /// </summary>
        public bool IsHomematicIp { get; set; }

        /// <summary>
        /// True because a thermostat spans several channels, which is why the datapoint lookups in
        /// this class search the whole channel list.
        /// </summary>
        public override bool HandlesMultipleChannels => true;

        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NormalThermostate;

        // 1. Abfrage möglich
        public override bool CanQueryValue => true;

        // 2. Einschaltbar
        public override bool CanTurnOn => true;

        // 3. Ausschaltbar
        public override bool CanTurnOff => true;

        // 4. Einschaltbar mit level
        public override bool CanTurnOnWithLevel => false;

        // 5. Ein-Pegelstufe 
        public override bool CanIncrementLevel => false;

        // 6. Aus-Pegelstufe 
        public override bool CanDecrementLevel => false;

        // 7. Temperatur setzbar 
        public override bool CanSetTemperature => true;

        // 8. Solltemperatur boostbar 
        public override bool CanBoostTemperature => true;

        // 9. Ein-Temperaturstufe 
        public override bool CanIncrementTemperature => true;

        // 10. Aus-Temperaturstufe 
        public override bool CanDecrementTemperature => true;

        // . type of device level parameter
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Degree;

        // Einschalten
        public override string TurnOnValue => IsHomematicIp ? "1" : "true";
        /// <summary>
        /// These match what DeviceActionSetControlMode writes: on HmIP the single control-mode
        /// datapoint takes "0" for auto and "1" for manual, while classic devices have one
        /// datapoint per mode that is triggered with "true".
        /// </summary>
        public override string AutoModeValue => IsHomematicIp ? "0" : "true";
        public override string ManuModeValue => IsHomematicIp ? "1" : "true";

        // Ausschalten
        public override string TurnOffValue => "4.5";

        // Einschalten mit Level
        public override string TurnOnWithLevelValue => "";

        // Solltemperatur setzen
        public override string SetTargetTemperatureValue => "{0}";

        // Prozent setzen
        public override string SetPercentageValue => "{0}";

        // Farbtemparatur setzen
        public override string SetColorTemperatureValue => "{0}";

        // Farbe setzen
        public override string SetColorValue => "{0}";

        /// <summary>
        /// Temperature requests and the on, off, report, query and channel-change requests share
        /// the 4.5 degree floor, the same value written for OFF and used as the off threshold in
        /// the powerState report; percentage, colour and any other request fall back to 0.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return Convert.ToDecimal(4.5);
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return Convert.ToDecimal(4.5);
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    {
                        return 0;
                    }
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    {
                        return 0;
                    }
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    {
                        return 0;
                    }
                default:
                    {
                        return Convert.ToDecimal(0);
                    }
            }
        }

        /// <summary>
        /// Every temperature-related request is capped at 30 degrees and percentage requests at 1,
        /// while colour and unknown requests get 0, giving them an empty 0 to 0 range together with
        /// MinimumValue.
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
                    return Convert.ToDecimal(30);
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    {
                        return 1;
                    }
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
                    {
                        return 0;
                    }
                case HomematicDeviceActionRequestEnum.SetColorRequest:
                    {
                        return 0;
                    }
                default:
                    {
                        return Convert.ToDecimal(0);
                    }
            }
        }

        // Query-Off-State-Value
        public override string QueryOffStateValue => "";

        // Name of the device
        public override string Name => "Thermostat";

        // Smart-Home-alexaDeviceCategory
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories =>
            new List<AlexaSmartHomeDeviceDisplayCategory>
            {
                AlexaSmartHomeDeviceDisplayCategory.Thermostat
            };

        // Smart-Home-alexaDeviceAppliances
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories =>
            new List<AlexaSmartHomeApplianceCategory>
            {
                AlexaSmartHomeApplianceCategory.Thermostat
            };

        /// <summary>
        /// Adds three interfaces to the default set: the thermostat controller with targetSetpoint
        /// and thermostatMode, a power controller and a temperature sensor, all proactively
        /// reported and retrievable. The four supported modes are exactly the strings the
        /// SetThermostatModeRequest branch of AdditionalDeviceActions switches on; a mode added
        /// here without a matching case there produces no datapoint writes.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            var powerControllerConfiguration = new ThermostatDeviceConfiguration
            {
                SupportedModes = new List<string> { "AUTO", "ECO", "OFF", "HEAT" }
            };

            return CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ThermostatController,
                    powerControllerConfiguration,
                    supportsProactivelyReported: true,
                    retrievable: true,
                    AlexaInterfaceCapabilityName.TargetSetpoint,
                    AlexaInterfaceCapabilityName.ThermostatMode),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController,
                    null,
                    supportsProactivelyReported: true,
                    retrievable: true,
                    default(AlexaInterfaceCapabilityName)),

                // custom added
                CapabilityFactory.Capability(AlexaSmartHomeInterface.TemperatureSensor,
                    null,
                    supportsProactivelyReported: true,
                    retrievable: true,
                    AlexaInterfaceCapabilityName.Temperature)
            );
        }

        /// <summary>
        /// Returns the iseId of the target-temperature datapoint for the active layout, or 0 when
        /// no climate channel has one.
        /// </summary>
        private int SetTemperatureIseId(IEnumerable<Channel> channels)
            => DeviceChannelIseId(channels, IsHomematicIp ? DeviceChannelDatapointType.SetPointTemperature : DeviceChannelDatapointType.SetTemperature);

        /// <summary>
        /// Builds the write that switches between automatic and manual control. NONE yields no
        /// action, and a missing datapoint (iseId 0) also yields null, so callers can add the
        /// result through AddIfNotNull without further checks. Any mode other than AutoMode is
        /// treated as manual.
        /// </summary>
        private AdditionalDeviceAction? DeviceActionSetControlMode(IEnumerable<Channel> channels, ThermostateSettingMode mode)
        {
            if (mode == ThermostateSettingMode.NONE)
                return null;

            // HmIP has one control-mode datapoint for both modes; classic devices need the
            // AutoMode or the ManuMode datapoint depending on the requested mode.
            int iseId = IsHomematicIp ? DeviceChannelIseId(channels, DeviceChannelDatapointType.ControlMode)
                : mode == ThermostateSettingMode.AutoMode ? DeviceChannelIseId(channels, DeviceChannelDatapointType.AutoMode)
                : DeviceChannelIseId(channels, DeviceChannelDatapointType.ManuMode);

            if (iseId == 0)
                return null;

            // HmIP writes "0" for auto and "1" otherwise; classic devices always write "true",
            // since true.ToString() gives "True" and is lowered here.
            var value = IsHomematicIp ? mode == ThermostateSettingMode.AutoMode ? "0" : "1"
                 : true.ToString().ToLowerInvariant();
            return new AdditionalDeviceAction()
            {
                IseId = iseId,
                IseValue = value
            };
        }

        /// <summary>
        /// Builds the target-temperature write for one TemperatureSettingMode, or null when nothing
        /// should be written. minValue and maxValue are the bounds handed to ArrangeMinMax for the
        /// ECO, COMFORT, ON and OFF values; NONE and FIXED values do not go through it.
        /// </summary>
        private AdditionalDeviceAction? DeviceActionSetTemperature(IDatapointStateManager stateManager, HConnectClientConfiguration config, List<Channel> channels,
            TemperatureSettingMode mode, decimal? modeValue, decimal? minValue = null, decimal? maxValue = null)
        {
            // Returns null for PRG, and for FIXED when the value is missing or 0. Example: FIXED
            // with 21 continues, FIXED with 0 stops here, NONE with any value continues.
            if (!((mode != TemperatureSettingMode.PRG) && !(mode == TemperatureSettingMode.FIXED && (modeValue == null || modeValue == 0))))
                return null;

            int iseId = 0;
            string value = "";

            switch (mode)
            {
                case TemperatureSettingMode.NONE:
                    // NONE re-sends the value the state list currently holds for the
                    // target-temperature datapoint, so the temperature stays unchanged while a
                    // write still goes out.
                    var x = stateManager.GetValue(config.Username, SetTemperatureIseId(channels).ToString());
                    iseId = SetTemperatureIseId(channels);
                    value = x;
                    break;
                case TemperatureSettingMode.FIXED:
                    iseId = SetTemperatureIseId(channels);
                    // decimal.ToString follows the current culture, so 21.5 can come out as
                    // "21,5"; the replace makes it "21.5" either way. A null modeValue cannot
                    // reach here because of the check above.
                    value = modeValue.ToString().Replace(",", ".");
                    break;
                case TemperatureSettingMode.ECO:
                    // HmIP devices get the configured eco temperature on the set-point datapoint,
                    // 0 before ArrangeMinMax when none is configured; classic devices instead
                    // trigger their lowering-mode datapoint with "true".
                    if (IsHomematicIp)
                    {
                        iseId = SetTemperatureIseId(channels);
                        value = config.HeaterConfiguration.DefaultEcoTemperature.GetValueOrDefault().ArrangeMinMax(minValue, maxValue).HmStringValue();
                    }
                    else
                    {
                        iseId = DeviceChannelIseId(channels, DeviceChannelDatapointType.LoweringMode);
                        value = true.ToString().ToLowerInvariant();
                    }
                    break;
                case TemperatureSettingMode.COMFORT:
                    // Same split as ECO with the configured comfort temperature; the HmIP lookup
                    // of SetPointTemperature is the datapoint SetTemperatureIseId also returns on
                    // HmIP.
                    if (IsHomematicIp)
                    {
                        iseId = DeviceChannelIseId(channels, DeviceChannelDatapointType.SetPointTemperature);
                        value = config.HeaterConfiguration.DefaultComfortTemperature.GetValueOrDefault().ArrangeMinMax(minValue, maxValue).HmStringValue();
                    }
                    else
                    {
                        iseId = DeviceChannelIseId(channels, DeviceChannelDatapointType.ComfortMode);
                        value = true.ToString().ToLowerInvariant();
                    }
                    break;
                // ON writes 30.5 and OFF writes 4.5 to the target temperature, each handed to
                // ArrangeMinMax with the supplied bounds.
                case TemperatureSettingMode.ON:
                    iseId = SetTemperatureIseId(channels);
                    value = Convert.ToDecimal(30.5).ArrangeMinMax(minValue, maxValue).HmStringValue();
                    break;
                case TemperatureSettingMode.OFF:
                    iseId = SetTemperatureIseId(channels);
                    value = Convert.ToDecimal(4.5).ArrangeMinMax(minValue, maxValue).HmStringValue();
                    break;
                // PRG was already rejected above; this case and the default leave iseId at 0,
                // which the check below turns into null.
                case TemperatureSettingMode.PRG:
                    break;
                default:
                    iseId = 0;
                    break;
            }
            // An empty value, for example when the state list holds nothing in the NONE case, also
            // suppresses the write.
            if (iseId == 0 || string.IsNullOrEmpty(value))
                return null;

            return new AdditionalDeviceAction()
            {
                IseId = iseId,
                IseValue = value
            };
        }

        /// <summary>
        /// Combines a control-mode write and a temperature write for one request. HmIP outside
        /// manual mode gets the bounds 5 to 30, every other case 4.5 to 30.5. When a temperature
        /// write exists, the mode write, if any, is listed first and the temperature write second,
        /// so the mode switch is sent before the new temperature. Without a temperature write,
        /// classic devices still get the mode write and HmIP devices get no writes at all.
        /// </summary>
        private IEnumerable<AdditionalDeviceAction?> ModeAndTemperature(IDatapointStateManager stateManager, HConnectClientConfiguration config,
            List<Channel> deviceChannels, ThermostateSettingMode thermostateSettingMode, TemperatureSettingMode temperatureSettingMode, decimal? temperatureSettingModeValue)
        {
            var actions = new List<AdditionalDeviceAction?>();

            var controlModeAction = DeviceActionSetControlMode(deviceChannels, thermostateSettingMode);
            string temperature = "";
            // Only for classic devices switching to manual mode: the current set temperature is
            // read so it can replace "true" as the value written to the manual-mode datapoint.
            if (thermostateSettingMode == ThermostateSettingMode.ManuMode && !IsHomematicIp)
                temperature = stateManager.GetValue(config.Username, DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature).ToString());
            var temperatureAction = DeviceActionSetTemperature(stateManager, config, deviceChannels, temperatureSettingMode, temperatureSettingModeValue,
                IsHomematicIp &&  thermostateSettingMode != ThermostateSettingMode.ManuMode ? 5 : Convert.ToDecimal(4.5),
                IsHomematicIp && thermostateSettingMode != ThermostateSettingMode.ManuMode ? 30 : Convert.ToDecimal(30.5));
            if (temperatureAction != null)
            {
                // temperature is non-empty only in the classic manual case above, so HmIP writes
                // and classic auto writes keep the value chosen by DeviceActionSetControlMode.
                if (!string.IsNullOrEmpty(temperature) && controlModeAction != null)
                    controlModeAction.IseValue = temperature;
                actions.AddIfNotNull(controlModeAction);
                actions.AddIfNotNull(temperatureAction);
            }
            else if (!IsHomematicIp && controlModeAction != null)
            {
                // wenn nicht geändert, dann der wert von SET_TEMPERATURE beim control mode setzen...
                var temperaturVal = stateManager.GetValue(config.Username, DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature).ToString());
                // On classic devices this replaces the "true" from DeviceActionSetControlMode with
                // the current set temperature, for auto as well as manual mode.
                controlModeAction.IseValue = temperaturVal;
                actions.AddIfNotNull(controlModeAction);
            }

            return actions;
        }

        /// <summary>
        /// Turns one request into the ordered datapoint writes for the device. Request types not
        /// handled below, and mode strings other than the four handled ones, return an empty list.
        /// Each case takes its settings from the client configuration's HeaterConfiguration.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction?> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            var gateway = deviceAction.Gateway;
            var config = gateway.ClientConfiguration;
            var actions = new List<AdditionalDeviceAction?>();

            IDatapointStateManager stateManager = gateway.DeviceStateList;

            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.SetThermostatModeRequest:
                    // The first parameter carries the mode name and must be present; matching is
                    // exact and case-sensitive, like the supported modes listed in
                    // GetCapabilities.
                    var strMode = deviceAction.Parameters[0].ToString();
                    switch (strMode)
                    {
                        case "AUTO":
                            // AUTO does not go through ModeAndTemperature: both writes are added
                            // directly, each only when non-null, with the HmIP bounds 5 to 30 or
                            // the classic bounds 4.5 to 30.5, and the classic auto-mode write
                            // keeps its "true" value.
                            actions.AddIfNotNull(DeviceActionSetControlMode(deviceChannels, ThermostateSettingMode.AutoMode));
                            actions.AddIfNotNull(DeviceActionSetTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.TemperatureSettingOnAutoMode, config.HeaterConfiguration.TemperatureSettingOnAutoModeValue,
                                IsHomematicIp ? 5 : Convert.ToDecimal(4.5), IsHomematicIp ? 30 : Convert.ToDecimal(30.5)));
                            break;

                        case "ECO":
                            actions = ModeAndTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.ThermostateSettingOnEcoMode,
                                config.HeaterConfiguration.TemperatureSettingOnEcoMode, config.HeaterConfiguration.TemperatureSettingOnEcoModeValue).ToList();
                            break;


                        // HEAT always switches to manual mode; ECO and OFF take their control mode
                        // from configuration, and OFF uses the same settings as TurnOffRequest.
                        case "HEAT":
                            actions = ModeAndTemperature(stateManager, config, deviceChannels, ThermostateSettingMode.ManuMode,
                                config.HeaterConfiguration.TemperatureSettingOnHeatMode, config.HeaterConfiguration.TemperatureSettingOnHeatModeValue).ToList();
                            break;

                        case "OFF":
                            actions = ModeAndTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.ThermostateSettingOnTurnOff,
                                config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOff, config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOffValue).ToList();
                            break;

                    }

                    break;

                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    actions = ModeAndTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.ThermostateSettingOnTurnOn,
                        config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOn, config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOnValue).ToList();
                    break;

                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    actions = ModeAndTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.ThermostateSettingOnTurnOff,
                        config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOff, config.HeaterConfiguration.ThermostateTemperatureSettingOnTurnOffValue).ToList();
                    break;

                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    // Temperature changes are written only when a change mode is configured; with
                    // NONE this request yields no writes.
                    if (config.HeaterConfiguration.ChangeTemperatureMode != ThermostateSettingMode.NONE)
                    {
                        // The value is normalised to a dot and parsed with en-GB, so "21,5" and
                        // "21.5" both become 21.5; an unparsable value yields no writes.
                        var newValue = deviceAction.NewValue.Replace(",", ".");
                        var culture = new CultureInfo("en-GB");
                        if (decimal.TryParse(newValue, culture, out decimal x))
                        {
                            // For increment and decrement the parsed value is a step applied to
                            // the current target temperature from the state list. Example: current
                            // "21.5" with a step of "1" gives 20.5 on decrement and 22.5 on
                            // increment. NewValue on the request is replaced with this absolute
                            // value; a plain set request keeps its NewValue as received.
                            if (deviceAction.DeviceActionRequest == HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest)
                            {
                                x = decimal.Parse(gateway.DeviceStateList.GetValue(config.Username, SetTemperatureIseId(deviceChannels).ToString()), culture) - x;
                                deviceAction.NewValue = x.HmStringValue();
                            }
                            else if (deviceAction.DeviceActionRequest == HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest)
                            {
                                x = decimal.Parse(gateway.DeviceStateList.GetValue(config.Username, SetTemperatureIseId(deviceChannels).ToString()), culture) + x;
                                deviceAction.NewValue = x.HmStringValue();
                            }

                            // The absolute value is written as FIXED, so a result of 0 produces no
                            // temperature write, although classic devices still get the mode
                            // write.
                            actions = ModeAndTemperature(stateManager, config, deviceChannels, config.HeaterConfiguration.ChangeTemperatureMode,
                                TemperatureSettingMode.FIXED, x).ToList();
                        }
                    }
                    break;
            }
            return actions;
        }

        /// <summary>
        /// Lists the datapoints reported for a request and how each raw value is converted;
        /// requests outside the listed cases get an empty list. Power state and target set point
        /// come from the set-point temperature datapoint on HmIP and from the set-temperature
        /// datapoint otherwise.
        /// </summary>
        public override List<ReportProperty>? GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            List<ReportProperty> reportProperties = new List<ReportProperty>();
            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:

                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:

                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:

                case HomematicDeviceActionRequestEnum.SetThermostatModeRequest:

                    if (IsHomematicIp)
                    {
                        reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState",
                            iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                            srcType: typeof(string), dstType: typeof(decimal),
                            transformFun: o =>
                            {
                                var temperature = (decimal)o;
                                // Power state is derived from the target temperature: 4.5 or less,
                                // the value written for OFF, reports OFF, while 5 or 21 report ON.
                                return temperature <= Convert.ToDecimal(4.5) ? "OFF" : "ON";
                            }));

                        // The set point is reported as an object holding the value with a CELSIUS
                        // scale.
                        reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.ThermostatController, "targetSetpoint",
                            iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointTemperature),
                            srcType: typeof(object), dstType: typeof(decimal),
                            transformFun: o => new { value = (decimal)o, scale = "CELSIUS" }));

                        // The mode is left out when the event comes from a SET_TEMPERATURE or
                        // LEVEL datapoint; otherwise a mode value of 0 reports AUTO and any other
                        // value HEAT. HmIP reads it from the set-point mode datapoint.
                        if (!"SET_TEMPERATURE".Equals(eventBase) && !"LEVEL".Equals(eventBase))
                            reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.ThermostatController, "thermostatMode",
                                iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetPointMode),
                                srcType: typeof(string), dstType: typeof(int),
                                transformFun: o => (int)o == 0 ? "AUTO" : "HEAT"));
                    }
                    else
                    {
                        reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState",
                            iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                            srcType: typeof(string), dstType: typeof(decimal),
                            transformFun: o =>
                            {
                                var temperature = (decimal)o;
                                return temperature <= Convert.ToDecimal(4.5) ? "OFF" : "ON";
                            }));

                        reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.ThermostatController, "targetSetpoint",
                            iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.SetTemperature),
                            srcType: typeof(object), dstType: typeof(decimal),
                            transformFun: o => new { value = (decimal)o, scale = "CELSIUS" }));

                        // Classic devices read the mode from the control-mode datapoint with the
                        // same 0 to AUTO mapping.
                        if (!"SET_TEMPERATURE".Equals(eventBase) && !"LEVEL".Equals(eventBase))
                            reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.ThermostatController, "thermostatMode",
                                iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ControlMode),
                                srcType: typeof(string), dstType: typeof(int),
                                transformFun: o => (int)o == 0 ? "AUTO" : "HEAT"));
                    }


                    // The measured temperature is added for every listed request with either
                    // layout.
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.TemperatureSensor, "temperature",
                        iseId: DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.ActualTemperature),
                        srcType: typeof(object), dstType: typeof(decimal),
                        transformFun: o => new { value = (decimal)o, scale = "CELSIUS" }));

                    break;

            }
            return reportProperties;
        }

        /// <summary>
        /// Searches the climate-control and weather-transmit channels in order and returns the
        /// iseId of the first channel's datapoint of the given type. Channels without datapoints or
        /// without that type are skipped, and 0 is returned when none matches, which the action
        /// builders treat as no datapoint.
        /// </summary>
        private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            var datapointIseIds = from dc in deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl
                                                       || dc.Type == DeviceChannelTypeEnum.WeatherTransmit).ToList()
                       select dc.Datapoints?.FirstOrDefault(dp => dp.Type == datapointType)?.IseId;

            var currentTemp = datapointIseIds.FirstOrDefault(iseId => iseId != null);
            return currentTemp != null ? currentTemp.Value : 0;
        }

        /// <summary>
        /// Keeps only climate-control channels with at least one datapoint, with the same filter
        /// for both layouts; weather-transmit channels, which DeviceChannelIseId also searches, are
        /// not returned here.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            var queryAbleDeviceChannels = IsHomematicIp
                ? deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl)
                    .Where(dc => dc.Datapoints.Any()).ToList()
                : deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl)
                    .Where(dc => dc.Datapoints.Any()).ToList();

            return queryAbleDeviceChannels;
        }

        /// <summary>
        /// Builds one operatable channel per valid climate channel that has all ten required
        /// datapoints. On HmIP several entries share a datapoint: turnOn, modeAuto, modeManual and
        /// controlMode point to the control-mode datapoint, and turnOff and the three
        /// target-temperature entries to the set-point temperature.
        /// </summary>
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            List<OperatableChannel> operatableChannels = new List<OperatableChannel>();


            // The low-battery datapoint is searched across all of the device's channels, not only
            // the valid ones, and the first match is used.
            var batteryLowDeviceChannel = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            int lowBatIseId = batteryLowDeviceChannel?.IseId ?? 0;

            var queryableDeviceChannels = GetValidChannels(deviceChannels, config);

            queryableDeviceChannels.ForEach(dc =>
             {
                 Datapoint? turnOnDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ComfortMode);
                 Datapoint? turnOffDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);
                 Datapoint? getTemperatureDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ActualTemperature);
                 Datapoint? setTemperatureDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);
                 Datapoint? incrementTemperatureDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);
                 Datapoint? decrementTemperatureDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetPointTemperature)
                    : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SetTemperature);
                 Datapoint? boostDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.BoostMode);
                 Datapoint? modeAutoDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                      : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.AutoMode);
                 Datapoint? modeManualDatapoint = IsHomematicIp ? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode)
                      : dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ManuMode);
                 Datapoint? controlModeDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.ControlMode);


                 // A channel missing any of the ten datapoints is skipped; the return leaves the
                 // ForEach lambda for this channel only, so the remaining channels are still
                 // processed.
                 if (turnOnDatapoint == null || turnOffDatapoint == null || getTemperatureDatapoint == null || setTemperatureDatapoint == null
                     || incrementTemperatureDatapoint == null || decrementTemperatureDatapoint == null || boostDatapoint == null
                     || modeAutoDatapoint == null || modeManualDatapoint == null || controlModeDatapoint == null)
                     return;

                 // Only turnOn, turnOff and the three target-temperature operations are offered as
                 // actions; the other ids, such as boost and the mode datapoints, are recorded in
                 // the map without a matching action.
                 var operatableChannel = new OperatableChannel
                 {
                     IgnoreChannel = dc.IgnoreChannel,
                     ChannelIseId = dc.IseId,
                     Device = dc.Device,
                     ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                     FriendlyName = dc.Name,
                     FriendlyDescription = $"Gerät: {dc.Name}",
                     Actions = new OperationDatapointNameEnum[] { OperationDatapointNameEnum.turnOn, OperationDatapointNameEnum.turnOff, OperationDatapointNameEnum.setTargetTemperature, OperationDatapointNameEnum.incrementTargetTemperature, OperationDatapointNameEnum.decrementTargetTemperature }.ToList(),
                     OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>
                     {
                         {OperationDatapointNameEnum.turnOn, turnOnDatapoint.IseId },
                         {OperationDatapointNameEnum.turnOff, turnOffDatapoint.IseId },
                         {OperationDatapointNameEnum.getTemperature, getTemperatureDatapoint.IseId },
                         {OperationDatapointNameEnum.setTargetTemperature, setTemperatureDatapoint.IseId },
                         {OperationDatapointNameEnum.incrementTargetTemperature, incrementTemperatureDatapoint.IseId },
                         {OperationDatapointNameEnum.decrementTargetTemperature , decrementTemperatureDatapoint.IseId },
                         {OperationDatapointNameEnum.boost , boostDatapoint.IseId },
                         {OperationDatapointNameEnum.modeAuto , modeAutoDatapoint.IseId },
                         {OperationDatapointNameEnum.modeManual , modeManualDatapoint.IseId },
                         {OperationDatapointNameEnum.controlMode , controlModeDatapoint.IseId },
                     },
                     Scopes = dc.Scopes,
                     Rooms = dc.Rooms,
                     Trades = dc.Trades,
                     CustomCommandSequences = dc.CustomCommandSequences
                 };

                 // The low-battery id goes to the first operatable channel only; resetting it to 0
                 // keeps it off the channels that follow.
                 if (lowBatIseId != 0)
                 {
                     operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                     lowBatIseId = 0;
                 }

                 // Each custom command's original command becomes an action if it is not one
                 // already. TryAdd maps it to -1 only when no id is recorded, so a command such as
                 // turnOn keeps its real datapoint id.
                 foreach (CustomCommandSequence customCommand in operatableChannel.CustomCommandSequences)
                 {
                     // actions is the channel's own list, so adding to it changes the operatable
                     // channel directly.
                     var actions = operatableChannel.Actions;
                     if (!actions.Contains(customCommand.OriginalCommand))
                     {
                         actions.Add(customCommand.OriginalCommand);
                     }

                     operatableChannel.OperationDatapointIseIds.TryAdd(customCommand.OriginalCommand, -1);
                 }

                 operatableChannels.Add(operatableChannel);
             });

            return operatableChannels;
        }

        /// <summary>
        /// Thermostats declare no additional device actions; an empty sequence is returned for
        /// every input.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum action, HomematicDeviceActionValueType valueType)>();
        }

        /// <summary>
        /// The value is passed through unchanged, null included.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string? valueToFormat)
        {
            return valueToFormat;
        }
    }
}
