/*
 * Describes a Homematic weather or climate channel to the rest of the program as a read-only
 * sensor. The capability flags turn off every switching, level and temperature command and leave
 * only value queries on. The min/max methods give the numeric bounds for each request type.
 * GetValidChannels and GetOperatableChannels keep only WeatherTransmit and ClimateControl
 * channels, and the latter builds one OperatableChannel per match, mapping each sensor datapoint
 * it finds to a query operation id. The remaining overrides return empty results or pass values
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Can be applied only to fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WeatherAttribute : HomematicPropertyAttribute
    {
        public override bool HandlesMultipleChannels => false;
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;
        /// <summary>
        /// Querying is the only operation flag set to true; every command flag below is false.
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
        /// The on and off values are the literal strings "true" and "false". The mode, level,
        /// temperature and percentage values are empty strings, and the two color values are a bare
        /// {0} placeholder.
        /// </summary>
        public override string TurnOnValue => "true";
        public override string AutoModeValue => String.Empty;
        public override string ManuModeValue => String.Empty;
        public override string TurnOffValue => "false";
        public override string TurnOnWithLevelValue => String.Empty;
        public override string SetTargetTemperatureValue => String.Empty;
        public override string SetPercentageValue => String.Empty;
        public override string SetColorTemperatureValue => "{0}";
        public override string SetColorValue => "{0}";
        /// <summary>
        /// Every branch and the default return 0, so the lower bound is 0 for any request type,
        /// including ones not listed.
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
                default: return 0;
            }
        }
        /// <summary>
        /// The upper bound is 1 for power, target-temperature, report, query, channel-change and
        /// percentage requests. It is 0 for the color requests and any unlisted value. Paired with
        /// MinimumValue, a QueryStateRequest has the range 0 to 1, while a SetColorRequest has 0 to
        /// 0.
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
                default: return 0;
            }
        }
        /// <summary>
        /// Same string as TurnOffValue.
        /// </summary>
        public override string QueryOffStateValue => "false";
        public override string Name => "Schalter";
        /// <summary>
        /// Each access builds a new list, so a caller changing the returned list does not affect
        /// later calls. The only category is TemperatureSensor.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>
        {
            AlexaSmartHomeDeviceDisplayCategory.TemperatureSensor
        };
        /// <summary>
        /// Also a fresh list on each access, and it is always empty.
        /// </summary>
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>
        {

        };
        /// <summary>
        /// The result does not depend on operatableChannels: it is the default capability set with
        /// one PowerController capability for PowerState added through Include.
        /// </summary>
        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            return CapabilityFactory.DefaultCapabilities().Include(new Capability[]{
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, default(IAlexaControllerConfiguration), true, true,
                    new AlexaInterfaceCapabilityName[] { AlexaInterfaceCapabilityName.PowerState })
                }
            );
        }
        /// <summary>
        /// No extra actions for any device action or channel list.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction,
            List<Channel> deviceChannels)
        {
            return Enumerable.Empty<AdditionalDeviceAction>();
        }
        /// <summary>
        /// Returns a new empty list on each call, so no properties are reported after an action,
        /// whatever the arguments.
        /// </summary>
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction,
            List<Channel> deviceChannels, string eventBase)
        {
             return new List<ReportProperty>();
        }
        /// <summary>
        /// Uses the same WeatherTransmit/ClimateControl filter as GetOperatableChannels and keeps
        /// input order. A null list makes Where throw ArgumentNullException, and an empty list
        /// gives an empty result.
        /// </summary>
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            return deviceChannels.
                Where(dc => dc.Type == DeviceChannelTypeEnum.WeatherTransmit || dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList();
        }
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            var operatableChannels = new List<OperatableChannel>();
            // Searches all channels, not only the weather ones, so a battery datapoint on another
            // channel type is still found. The first match in channel order, then datapoint order,
            // wins.
            var lowBatDatapoint =
                deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);

            // 0 stands for "no low-battery datapoint", so a datapoint whose IseId is itself 0 is
            // treated the same way.
            var lowBatIseId = lowBatDatapoint?.IseId ?? 0;
            // ToList materializes the filtered channels so ForEach can run. The lambda appends to
            // operatableChannels and changes lowBatIseId, which it captures from the enclosing
            // method.
            deviceChannels.
                Where(dc => dc.Type == DeviceChannelTypeEnum.WeatherTransmit || dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList().ForEach(
                dc =>
                {
                    // Temperature and ActualTemperature are interchangeable here: whichever
                    // appears first in the channel's datapoints is used.
                    var temp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Temperature || dp.Type == DeviceChannelDatapointType.ActualTemperature);
                    var humidity = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Humidity);
                    // Every matching channel yields an entry, even one with IgnoreChannel set; the
                    // flag is only copied across. A null Address gives an empty ApplianceId.
                    // Actions always hold queryValues and queryWeather, while the dictionary
                    // starts empty and gets only the datapoints found below.
                    var oc =
                        new OperatableChannel
                        {
                            IgnoreChannel = dc.IgnoreChannel,
                            ChannelIseId = dc.IseId,
                            Device = dc.Device,
                            ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                            FriendlyName = dc.Name,
                            FriendlyDescription = "Gerät: " + dc.Name,
                            Actions = new List<OperationDatapointNameEnum>{OperationDatapointNameEnum.queryValues, OperationDatapointNameEnum.queryWeather},
                            OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>(),
                            Scopes = dc.Scopes,
                            Rooms = dc.Rooms,
                            Trades = dc.Trades,
                            CustomCommandSequences = dc.CustomCommandSequences
                        };
                    // Each optional datapoint adds its own key, and each key is added at most once
                    // per channel, so Dictionary.Add cannot hit a duplicate key here.
                    if (temp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryTemperature, temp.IseId);
                    }
                    if (humidity != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryHumidity, humidity.IseId);
                    }
                    // Raining, wind speed, wind direction, sunshine duration and brightness follow
                    // the same pattern: the first datapoint of the type is added only if present.
                    // A channel without them simply lacks those keys.
                    var rainingDp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Raining);
                    if (rainingDp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryRainingState, rainingDp.IseId);
                    }
                    var windSpeedDp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.WindSpeed);
                    if (windSpeedDp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryWindSpeed, windSpeedDp.IseId);
                    }
                    var windDirectionDp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.WindDirection);
                    if (windDirectionDp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryWindDirection, windDirectionDp.IseId);
                    }
                    var sunshineDurationDp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.SunshineDuration);
                    if (sunshineDurationDp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.querySunshineDuration, sunshineDurationDp.IseId);
                    }
                    var brightnessDp = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Brightness);
                    if(brightnessDp != null)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryBrightness, brightnessDp.IseId);
                    }
                    // lowBatIseId is reset after its first use, so only the first filtered channel
                    // gets queryLowbat. For example, with a WeatherTransmit channel followed by a
                    // ClimateControl channel and a battery datapoint with IseId 1234, the first
                    // entry maps queryLowbat to 1234 and the second has no queryLowbat key.
                    if (lowBatIseId != 0)
                    {
                        oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                        lowBatIseId = 0;
                    }
                    operatableChannels.Add(oc);
                });
            // The result follows the order of the filtered input channels, and an empty input
            // gives an empty list.
            return operatableChannels;
        }
        /// <summary>
        /// No follow-up actions for any device action.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>
            GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
        }
        /// <summary>
        /// Returns the input unchanged for every value type, including null.
        /// </summary>
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType,
            string valueToFormat)
        {
            return valueToFormat;
        }
    }
}
