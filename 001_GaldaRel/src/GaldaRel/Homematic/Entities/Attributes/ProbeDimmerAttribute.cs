/*
 * Describes a Homematic dimmer actuator as a field attribute: fixed capability flags, value
 * strings and per-request ranges, plus the methods that turn a device's channel list into
 * operatable channels, Alexa capabilities and report properties. Channel selection is the same
 * everywhere: only channels typed ClimateControl, Dimmer or Switch take part, and within them the
 * Level datapoint carries on/off and brightness. GetOperatableChannels maps each such channel's
 * Level datapoint id onto the on, off, query and percentage operations.
 * GetReportPropertiesOnAction and UpdateStatelistAfterDeviceAction look up that same Level
 * datapoint again to report or record state after an action. Levels are decimals from 0 to 1 and
 * are reported to Alexa as whole percentages.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Controllers;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Homematic device type 'Dimmeraktor'
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ProbeDimmerAttribute : HomematicPropertyAttribute
    {
        // Device Channel Properties
        public override Boolean HandlesMultipleChannels => false;

        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        // Device Operations for HConnect
        public override Boolean CanQueryValue => true;

        public override Boolean CanTurnOn => true;

        public override Boolean CanTurnOff => true;

        /// <summary>
        /// Level-based operations are enabled; GetOperatableChannels backs setting, incrementing
        /// and decrementing the percentage with the channel's Level datapoint.
        /// </summary>
        public override Boolean CanTurnOnWithLevel => true;

        public override Boolean CanIncrementLevel => true;

        public override Boolean CanDecrementLevel => true;

        public override Boolean CanSetTemperature => true;

        public override Boolean CanIncrementTemperature => true;

        public override Boolean CanDecrementTemperature => true;

        public override Boolean CanBoostTemperature => false;

        // Device Capabilities
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;

        // Device Values
        public override String TurnOnValue => "1.0";

        /// <summary>
        /// This is a format string with a single placeholder and no fixed text around it, so the
        /// output is the substituted level value alone; the percentage and color values below use
        /// the same form.
        /// </summary>
        public override String TurnOnWithLevelValue => "{0}";

        public override String TurnOffValue => "0";

        public override String AutoModeValue => String.Empty;

        /// <summary>
        /// The off state is given as the six-decimal text "0.000000", a different string from
        /// TurnOffValue "0"; keep both in step if the off value changes.
        /// </summary>
        public override String QueryOffStateValue => "0.000000";

        /// <summary>
        /// Empty strings for the mode values leave no text to send for auto or manual mode.
        /// </summary>
        public override String ManuModeValue => String.Empty;

        public override String SetTargetTemperatureValue => String.Empty;

        public override String SetPercentageValue => "{0}";

        public override String SetColorTemperatureValue => "{0}";

        public override String SetColorValue => "{0}";

        /// <summary>
        /// Every request, whether listed or falling to default, yields zero, so the lower bound of
        /// all ranges is 0.
        /// </summary>
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
        {
            switch (deviceRequest)
            {
                case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                    return decimal.Zero;
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                    return decimal.Zero;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return decimal.Zero;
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

        /// <summary>
        /// No extra actions are chained after any device action; the result is an empty sequence
        /// for every input.
        /// </summary>
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <summary>
        /// Power, temperature, query, channel-change and percentage requests get an upper bound of
        /// 1, matching a level range of 0 to 1. Color requests and any unlisted request get 0, so
        /// for them the minimum and maximum coincide at zero.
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
                    return decimal.One;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    return decimal.One;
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

        public override String Name => "Dimmer";

        /// <summary>
        /// A new list is built on every read, so a caller that modifies it does not affect later
        /// reads; the same holds for ApplianceCategories.
        /// </summary>
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new()
        {
            AlexaSmartHomeDeviceDisplayCategory.Light
        };

        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new()
        {
            AlexaSmartHomeApplianceCategory.Light
        };

        /// <summary>
        /// Extracts the device channel ise id
        /// </summary>
        /// <param name="deviceChannels"></param>
        /// <param name="datapointType"></param>
        /// <returns></returns>
        private Int32 DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            // Keeps only ClimateControl, Dimmer and Switch channels and takes each one's first
            // datapoint of the requested type, giving null where a channel has none.
            IEnumerable<Int32?> iseIds =
                deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                                           dc.Type == DeviceChannelTypeEnum.Dimmer ||
                                           dc.Type == DeviceChannelTypeEnum.Switch)
                              .ToList()
                              .Select(dc => {
                                  Datapoint levelDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                                  return levelDatapoint?.IseId;
                              });

            // The first non-null id wins in channel order, and with no match the result is 0.
            // Unlike FirstDatapointOfType, an id of zero or below is accepted here. Example:
            // channels [Switch without Level, Dimmer with Level id 1234] give 1234.
            return iseIds.FirstOrDefault(iseId => iseId.HasValue) ?? 0;
        }

        public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
        {
            // Capabilities are the same for every call: the factory defaults plus PowerController
            // with no property name and BrightnessController exposing brightness. These are the
            // two interfaces GetReportPropertiesOnAction reports on.
            return CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, properties: default(AlexaInterfaceCapabilityName)),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.BrightnessController, properties: AlexaInterfaceCapabilityName.Brightness));
        }

        public override void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction,
                                                     List<Channel> deviceChannels)
        {
            // A query only reads state, so nothing is recorded; every other request, including
            // color or temperature requests, updates the state through the Level datapoint.
            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    break;
                default:
                    // FirstDatapointOfType is handed over as the lookup, so the same channel
                    // filter and positive-id rule pick the datapoint; the LEVEL name and double
                    // type are passed alongside it.
                    deviceAction.UpdateDeviceActionState(FirstDatapointOfType, deviceChannels, DeviceChannelDatapointType.Level, "LEVEL", "double");
                    break;
            }
        }

        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, String eventBase)
        {
            // Requests the switch does not handle, such as channel change, color and temperature
            // requests, return this list empty.
            List<ReportProperty> reportProperties = new();

            HomematicDeviceActionRequestEnum deviceActionRequest = deviceAction.DeviceActionRequest;
            switch (deviceActionRequest)
            {
                // Turning on reports power as the literal ON, but brightness is not fixed: the
                // Level datapoint id is given together with a converter that receives a Decimal
                // level and scales it to a whole percent.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(String), typeof(String)));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            // Convert.ToInt32 on a decimal rounds to the nearest integer with ties
                            // to even: 0.35 gives 35, 1.0 gives 100, and 0.125 gives 12.5, which
                            // rounds to 12.
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(String), typeof(String)));
                    // Off is reported entirely as literals, power OFF and brightness 0, with Int32
                    // as both types because no conversion is applied.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", (Object)0, typeof(Int32), typeof(Int32)));
                    break;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                    // After setting a percentage the power state is derived from the level: any
                    // level above zero counts as ON, so 0.01 reports ON and 0 reports OFF.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(String), typeof(Decimal), (o) =>
                        {
                            return (Decimal)o > Decimal.Zero ? "ON" : "OFF";
                        }));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                    // Increments report power as the literal ON, unlike decrements, which derive
                    // it from the level so that stepping down to zero reports OFF.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(String), typeof(String)));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(String), typeof(Decimal), (o) =>
                        {
                            return (Decimal)o > Decimal.Zero ? "ON" : "OFF";
                        }));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                    // Proactive reports and state queries derive both properties from the level,
                    // producing the same pair as a set-percentage request.
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(String), typeof(Decimal), (o) =>
                        {
                            return (Decimal)o > Decimal.Zero ? "ON" : "OFF";
                        }));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(String), typeof(Decimal), (o) =>
                        {
                            return (Decimal)o > Decimal.Zero ? "ON" : "OFF";
                        }));
                    reportProperties.Add(new ReportProperty(deviceActionRequest, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(Int32), typeof(Decimal), (o) =>
                        {
                            return Convert.ToInt32((Decimal)o * 100);
                        }));
                    break;
            };

            return reportProperties;
        }

        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Uses the same three channel types as every other lookup in this class; channels of
            // any other type are dropped.
            return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                                              dc.Type == DeviceChannelTypeEnum.Dimmer ||
                                              dc.Type == DeviceChannelTypeEnum.Switch)
                                 .ToList();
        }

        /// <summary>
        /// Die Methode gibt das erste Datapoint für den angegebenen Datapoint Typ zurück
        /// </summary>
        /// <param name="deviceChannels"></param>
        /// <param name="datapointType"></param>
        /// <returns></returns>
        private Datapoint FirstDatapointOfType(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            // Channels without a datapoint of the type yield null. The pattern drops those
            // together with any datapoint whose id is zero or negative, so the result is the first
            // positive-id datapoint in channel order, or null when none exists.
            IEnumerable<Datapoint> levelDatapoints =
                deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                                           dc.Type == DeviceChannelTypeEnum.Dimmer ||
                                           dc.Type == DeviceChannelTypeEnum.Switch)
                              .Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType))
                              .Where(dp => dp is {IseId: > 0 });

            return levelDatapoints.FirstOrDefault();
        }

        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            List<OperatableChannel> operatableChannels = new List<OperatableChannel>();

            // The low-battery datapoint is searched across all channels regardless of type, unlike
            // the operation datapoints below; the first one found is used, and 0 means none.
            Datapoint lowBatDatapoint = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            Int32 lowBatIseId = lowBatDatapoint?.IseId ?? 0;

            deviceChannels.ToList()
                          .ForEach(dc => {
                              // Only the three handled channel types become operatable, and each
                              // gets its own id map and action list.
                              if (dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                                  dc.Type == DeviceChannelTypeEnum.Dimmer ||
                                  dc.Type == DeviceChannelTypeEnum.Switch)
                              {
                                  Dictionary<OperationDatapointNameEnum, Int32> operationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, Int32>();
                                  List<OperationDatapointNameEnum> actions = new List<OperationDatapointNameEnum>();
                                  dc.Datapoints.ToList()
                                      .ForEach(dp =>
                                      {
                                          // Only Level datapoints map to operations; all other
                                          // datapoint types on the channel are skipped.
                                          if (dp.Type == DeviceChannelDatapointType.Level)
                                          {
                                              // The query entry uses TryAdd and is not added to
                                              // actions, so it is readable but not offered as an
                                              // action; the first Level datapoint keeps it.
                                              operationDatapointIseIds.TryAdd(OperationDatapointNameEnum.queryOnOffState, dp.IseId);
                                              // Each operation is registered only if absent. When
                                              // a channel has several Level datapoints, every
                                              // operation points at the first one, and actions
                                              // holds each name once, in the order turnOn,
                                              // turnOff, setPercentage, incrementPercentage,
                                              // decrementPercentage.
                                              if (operationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.turnOn) == false)
                                              {
                                                  operationDatapointIseIds.Add(OperationDatapointNameEnum.turnOn, dp.IseId);
                                                  actions.Add(OperationDatapointNameEnum.turnOn);
                                              }
                                              if (operationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.turnOff) == false)
                                              {
                                                  operationDatapointIseIds.Add(OperationDatapointNameEnum.turnOff, dp.IseId);
                                                  actions.Add(OperationDatapointNameEnum.turnOff);
                                              }
                                              if (operationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.setPercentage) == false)
                                              {
                                                  operationDatapointIseIds.Add(OperationDatapointNameEnum.setPercentage, dp.IseId);
                                                  actions.Add(OperationDatapointNameEnum.setPercentage);
                                              }
                                              if (operationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.incrementPercentage) == false)
                                              {
                                                  operationDatapointIseIds.Add(OperationDatapointNameEnum.incrementPercentage, dp.IseId);
                                                  actions.Add(OperationDatapointNameEnum.incrementPercentage);
                                              }
                                              if (operationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.decrementPercentage) == false)
                                              {
                                                  operationDatapointIseIds.Add(OperationDatapointNameEnum.decrementPercentage, dp.IseId);
                                                  actions.Add(OperationDatapointNameEnum.decrementPercentage);
                                              }
                                          }
                                      });

                                  // A channel without a Level datapoint leaves the map empty and
                                  // produces no operatable channel.
                                  if (operationDatapointIseIds.Any())
                                  {
                                      // ApplianceId falls back to an empty string when the channel
                                      // has no address; the description prefixes the channel name
                                      // with a fixed German label.
                                      OperatableChannel operatableChannel = new OperatableChannel
                                      {
                                          IgnoreChannel = dc.IgnoreChannel,
                                          ChannelIseId = dc.IseId,
                                          ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                                          Device = dc.Device,
                                          FriendlyName = dc.Name,
                                          FriendlyDescription = $"Gerät: {dc.Name}",
                                          Actions = actions,
                                          OperationDatapointIseIds = operationDatapointIseIds,
                                          Scopes = dc.Scopes,
                                          Rooms = dc.Rooms,
                                          Trades = dc.Trades,
                                          CustomCommandSequences = dc.CustomCommandSequences
                                      };

                                      // Add Low Bat Level only to first available operatableChannel
                                      if (lowBatIseId != 0)
                                      {
                                          // The low-battery id goes to the first operatable
                                          // channel only; resetting it to 0 keeps later channels
                                          // from also receiving it. The key cannot already exist
                                          // here because the map so far holds only Level
                                          // operations.
                                          operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                                          lowBatIseId = 0;
                                      }

                                      // Also add virtual datapoint (IseId < 0) for custom command
                                      foreach (CustomCommandSequence customCommand in operatableChannel.CustomCommandSequences)
                                      {
                                          // A custom command's original command is added as an
                                          // action only once, even when it matches a built-in
                                          // action such as turnOn.
                                          if (!operatableChannel.Actions.Contains(customCommand.OriginalCommand))
                                          {
                                              operatableChannel.Actions.Add(customCommand.OriginalCommand);
                                          }
                                          // TryAdd leaves an existing real datapoint id in place,
                                          // so only commands without one get the virtual id -1.
                                          // Example: a custom turnOn keeps the Level id, while a
                                          // command name not yet mapped gets -1.
                                          operatableChannel.OperationDatapointIseIds.TryAdd(customCommand.OriginalCommand, -1);
                                      }

                                      operatableChannels.Add(operatableChannel);
                                  }
                              }
                          });

            return operatableChannels;
        }

        /// <summary>
        /// No additional actions exist for any device action, so FormatAdditionalDeviceActionValue
        /// below has no extra value types to handle.
        /// </summary>
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
        {
            return Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
        }

        public override String FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, String valueToFormat)
        {
            // The value is returned as given, whatever the value type.
            return valueToFormat;
        }
    }
}
