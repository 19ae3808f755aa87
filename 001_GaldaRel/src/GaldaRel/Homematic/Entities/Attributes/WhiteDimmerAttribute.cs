/*
 * Maps a Homematic white dimmer onto Alexa light capabilities: power, brightness and color
 * temperature in kelvin. GetOperatableChannels keeps the Dimmer and ClimateControl channels and
 * records, for each one, which datapoint id serves each operation. Turning on prefers an OLD_LEVEL
 * datapoint when the channel has one. That choice also sets the HasOldLevel flag read by
 * TurnOnValue, so the value written on turn-on depends on the channel handled last.
 * GetReportPropertiesOnAction and UpdateStatelistAfterDeviceAction locate the level and white
 * color temperature datapoints through the same channel filter. Limits are 0 to 1 for level-style
 * requests and 2200 to 6500 for color temperature requests.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using System.Linq.Expressions;

namespace GaldaRel.Homematic.Entities.Attributes
{
    /// <summary>
    /// Represents the white dimmer attribute in Homematic.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WhiteDimmerAttribute : HomematicPropertyAttribute
    {
        #region private fields

        /// <summary>
        /// Written for every filtered channel in GetOperatableChannels and read by TurnOnValue:
        /// true makes turn-on send "true", false makes it send "1". The flag lives on the attribute
        /// instance, so between calls it reflects the most recently examined Dimmer or
        /// ClimateControl channel, even one that was then skipped for lacking LEVEL.
        /// </summary>
        private bool HasOldLevel { get; set; } = false;

        #endregion

        #region overrides of HomematicPropertyAttribute

        /// <summary>Returns <c>true</c> if channels of the different interfaces are mixed in one device.</summary>
        public override bool HandlesMultipleChannels => false;

        /// <inheritdoc />
        public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

        /// <summary>Returns <c>true</c> if the value can be queried.</summary>
        public override bool CanQueryValue => true;

        /// <summary>True, wenn bei einem Kanal die Eigenschaft true auf true gesetzt werden kann.</summary>
        public override bool CanTurnOn => true;

        /// <summary>True, wenn bei einem Kanal die Eigenschaft true auf false gesetzt werden kann.</summary>
        public override bool CanTurnOff => true;

        /// <summary>True, wenn ein Kanal einen Integer-Wert auf einen bestimmten Wert setzen kann.</summary>
        public override bool CanTurnOnWithLevel => true;

        /// <summary>True, wenn der Wert eines Kanals bezüglich des höchsten Wertes aller Kanäle inkrementiert werden kann.</summary>
        /// <remarks>"measuredValue", "Level" and "LEVEL" must have a direction to increment</remarks>
        /// <example>
        /// Kanal 1 hat LEVEL 70%, Kanal 2 hat LEVEL 50%, Kanal 3 keinen LEVEL 
        /// dann wird auch Kanal 3 auf LEVEL 70% gesetzt
        /// UND
        /// alle Kanäle mit LEVEL 70% und bla auf LEVEL 80% gesetzt, wenn inkrementiert wird.
        /// </example>
        public override bool CanIncrementLevel => true;

        /// <summary>True, wenn der Wert eines Kanals bezüglich des höchsten Wertes aller Kanäle dekrementiert werden kann.</summary>
        public override bool CanDecrementLevel => true;


        /// <summary>True, wenn bei einem Kanal die Eigenschaft set_point_temperature auf einen konkreten Wert gesetzt werden kann.</summary>
        public override bool CanSetTemperature => false;

        /// <summary>Returns <c>true</c> if the temperature can be incremented.</summary>
        public override bool CanIncrementTemperature => false;

        /// <summary>Returns <c>true</c> if the temperature can be decremented.</summary>
        public override bool CanDecrementTemperature => false;

        /// <summary>Returns <c>true</c> if target temperature is boostable</summary>
        public override bool CanBoostTemperature => false;

        /// <summary>Type of the device level</summary>
        public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;

        /// <summary>Parameter TurnOnValue of the alexaInterface</summary>
        public override string TurnOnValue => HasOldLevel ? "true" : "1";

        /// <summary>Parameter AutoModeValue of the alexaInterface</summary>
        public override string AutoModeValue => string.Empty;

        /// <summary>Parameter ManuModeValue of the alexaInterface</summary>
        public override string ManuModeValue => string.Empty;

        /// <summary>Parameter TurnOffValue of the alexaInterface</summary>
        public override string TurnOffValue => "0";

        /// <summary>Parameter TurnOnWithLevelValue of the alexaInterface</summary>
        public override string TurnOnWithLevelValue => "{0}";

        /// <inheritdoc />
        public override string SetTargetTemperatureValue => "";

        /// <inheritdoc />
        public override string SetPercentageValue => "{0}";

        /// <inheritdoc />
        public override string SetColorTemperatureValue => "{0}";

        /// <inheritdoc />
        public override string SetColorValue => "{0}";

        /// <inheritdoc />
        public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
        {
            HomematicDeviceActionRequestEnum.TurnOnRequest => 0,
            HomematicDeviceActionRequestEnum.TurnOffRequest => 0,
            HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => 0,
            HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => 0,
            HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => 0,
            HomematicDeviceActionRequestEnum.ProActivelyReport => 0,
            HomematicDeviceActionRequestEnum.QueryStateRequest => 0,
            HomematicDeviceActionRequestEnum.SetPercentageRequest => 0,
            HomematicDeviceActionRequestEnum.IncrementPercentageRequest => 0,
            HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 0,
            HomematicDeviceActionRequestEnum.ChangeChannelRequest => 0,
            HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => 2200,
            HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => 2200,
            HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 2200,
            HomematicDeviceActionRequestEnum.SetColorRequest => 0,
            _ => 0
        };

        /// <inheritdoc />
        public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
        {
            HomematicDeviceActionRequestEnum.TurnOnRequest => 1,
            HomematicDeviceActionRequestEnum.TurnOffRequest => 1,
            HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => 1,
            HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => 1,
            HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => 1,
            HomematicDeviceActionRequestEnum.ProActivelyReport => 1,
            HomematicDeviceActionRequestEnum.QueryStateRequest => 1,
            HomematicDeviceActionRequestEnum.SetPercentageRequest => 1,
            HomematicDeviceActionRequestEnum.IncrementPercentageRequest => 1,
            HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 1,
            HomematicDeviceActionRequestEnum.ChangeChannelRequest => 1,
            HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => 6500,
            HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => 6500,
            HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 6500,
            HomematicDeviceActionRequestEnum.SetColorRequest => 0,
            _ => 0
        };

        /// <summary>Returns the name of the attribute.</summary>
        public override string Name => "WhiteDimmer";

        /// <summary>Value for checking if the light is off</summary>
        public override string QueryOffStateValue => "0.000000";

        /// <inheritdoc />
        public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.Light };

        /// <inheritdoc />
        public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.Light };

        /// <inheritdoc />
        public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
            => deviceChannels
                .Where(dc =>
                    dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                    dc.Type == DeviceChannelTypeEnum.Dimmer)
                .ToList();

        /// <inheritdoc />
        public override List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels) => CapabilityFactory.DefaultCapabilities().Include(
            CapabilityFactory.Capability(
                alexaSmartHomeInterface: AlexaSmartHomeInterface.AlexaPowerControllerInterface,
                capabilities: new[]
                {
                   AlexaInterfaceCapabilityName.Powerstate
                }),
            CapabilityFactory.Capability(
                alexaSmartHomeInterface: AlexaSmartHomeInterface.AlexaBrightnessControllerInterface,
                capabilities: new[]
                {
                    AlexaInterfaceCapabilityName.Brightness
                }),
            CapabilityFactory.Capability(
                alexaSmartHomeInterface: AlexaSmartHomeInterface.AlexaColorTemperatureControllerInterface,
                capabilities: new[]
                {
                    AlexaInterfaceCapabilityName.ColorTemperatureInKelvin
                })
        );

        /// <inheritdoc />
        public override void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            // Only query and color temperature requests leave the stored level alone. Every other
            // request, including turn-on, turn-off and the percentage requests, refreshes the
            // LEVEL state as a double.
            switch (deviceAction.DeviceActionRequest)
            {
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                    break;
                default:
                    // FirstDatapointOfType is passed as the lookup, so the update targets the
                    // LEVEL datapoint of the first Dimmer or ClimateControl channel that has one
                    // with an id.
                    deviceAction.UpdateDeviceActionState(FirstDatapointOfType, deviceChannels, DeviceChannelDatapointType.Level, "LEVEL", "double");
                    break;
            };
        }

        /// <inheritdoc />
        public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
        {
            // This device type issues no follow-up actions, so callers always get an empty
            // sequence.
            return Enumerable.Empty<AdditionalDeviceAction>();
        }

        /// <inheritdoc />
        public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
        {
            // Each handled request adds the same three properties in the same order: powerState,
            // brightness and colorTemperatureInKelvin.
            var reportProperties = new List<ReportProperty>();

            // Requests not listed here, such as the temperature requests, SetColorRequest or
            // ChangeChannelRequest, add nothing and yield an empty list.
            switch (deviceAction.DeviceActionRequest)
            {
                // Turn-on reports power as a fixed "ON" and does not read the device for it, but
                // brightness and color temperature are read from their datapoints.
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaPowerControllerInterface, "powerState", "ON", typeof(string), typeof(string)));
                    // The level is a 0 to 1 decimal that is scaled to a percent: 0.75 becomes 75.
                    // Convert.ToInt32 rounds half to even, so 0.505 gives 50.5 and then 50.
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaBrightnessControllerInterface, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), (o) => Convert.ToInt32((decimal)o * 100)));
                    // Color temperature is already in kelvin and is only converted to int. When
                    // the channel has no such datapoint, the id passed here is 0.
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaColorTemperatureControllerInterface, "colorTemperatureInKelvin", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.WhiteColorTemperature), typeof(int), typeof(decimal), (o) => Convert.ToInt32(o)));
                    break;
                // Turn-off reports a fixed "OFF" and a fixed brightness of 0 without reading the
                // level. Color temperature is still read from its datapoint.
                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaPowerControllerInterface, "powerState", "OFF", typeof(string), typeof(string)));
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaBrightnessControllerInterface, "brightness", 0, typeof(int), typeof(int)));
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaColorTemperatureControllerInterface, "colorTemperatureInKelvin", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.WhiteColorTemperature), typeof(int), typeof(decimal), (o) => Convert.ToInt32(o)));
                    break;
                case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                case HomematicDeviceActionRequestEnum.ProActivelyReport:
                case HomematicDeviceActionRequestEnum.QueryStateRequest:
                    // Power state is derived from the level: any value above 0 reports "ON" (0.01
                    // gives "ON"), and exactly 0 reports "OFF".
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaPowerControllerInterface, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), (o) => (decimal)o > 0 ? "ON" : "OFF"));
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaBrightnessControllerInterface, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), (o) => Convert.ToInt32((decimal)o * 100)));
                    reportProperties.Add(new ReportProperty(deviceAction.DeviceActionRequest, AlexaSmartHomeInterface.AlexaColorTemperatureControllerInterface, "colorTemperatureInKelvin", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.WhiteColorTemperature), typeof(int), typeof(decimal), (o) => Convert.ToInt32(o)));
                    break;
            }

            return reportProperties;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns the id of the first datapoint of the given type, scanning Dimmer and
        /// ClimateControl channels in order. Returns 0 when none has one. Unlike
        /// FirstDatapointOfType, it yields the id, not the datapoint.
        /// </summary>
        private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
        {
            var levelDatapoints = deviceChannels
                .Where(dc =>
                    dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                    dc.Type == DeviceChannelTypeEnum.Dimmer)
                .Select(dc =>
                {
                    // Only the first datapoint of the type in each channel is considered. Channels
                    // without it produce null here and are passed over at the final step.
                    var datapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
                    return datapoint?.IseId;
                });

            // Because the query is lazy, scanning stops at the first channel that produces a
            // non-null id.
            return levelDatapoints.FirstOrDefault(iseId => iseId is not null) ?? 0;
        }

        /// <summary>Queries the first datapoint of the given type from the dimmer channels.</summary>
        /// <param name="deviceChannels">An IEnumerable of all relevant device channels</param>
        /// <param name="datapointType">deviceChannel-datapoint-type</param>
        /// <returns>Returns first datapoint of a type</returns>
        private Datapoint FirstDatapointOfType(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
             => deviceChannels
             .Where(dc => dc.Type switch
             {
                 DeviceChannelTypeEnum.ClimateControl => true,
                 DeviceChannelTypeEnum.Dimmer => true,
                 _ => false
             })
            .Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType))
            .FirstOrDefault(dp => dp?.IseId is not null);

        /// <inheritdoc />
        public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
        {
            // Stays empty when no channel passes the filter or none has a LEVEL datapoint.
            var operatableChannels = new List<OperatableChannel>();

            // The low-battery datapoint is searched across all channels, not only dimmer ones, and
            // the first match wins.
            var lowBatareyState = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
            // 0 stands for "no low-battery datapoint" in the check further down.
            var lowBatIseId = lowBatareyState?.IseId ?? 0;

            // Uses the same Dimmer or ClimateControl filter as GetValidChannels, so the operatable
            // channels are a subset of the valid ones.
            deviceChannels
                .Where(dc =>
                    dc.Type == DeviceChannelTypeEnum.ClimateControl ||
                    dc.Type == DeviceChannelTypeEnum.Dimmer)
                .ToList()
                .ForEach(dc =>
                {
                    // Optional: it decides whether the channel gets a setColorTemperature action
                    // and an id for it.
                    var whiteColorTempIseId = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.WhiteColorTemperature)?.IseId;

                    // Assigned before the LEVEL check below, so a channel that is later skipped
                    // still changes the flag that TurnOnValue reads.
                    HasOldLevel = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.OldLevel) is not null;

                    // Holds OLD_LEVEL when present and otherwise LEVEL. It is used only to choose
                    // the turn-on target.
                    var levelDatapoint = HasOldLevel ?
                        dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.OldLevel) :
                        dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);

                    // A channel without LEVEL is skipped entirely and produces no operatable
                    // channel, even if OLD_LEVEL exists.
                    var newLevelDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
                    if (newLevelDatapoint is null)
                    {
                        return;
                    }

                    // The LEVEL id serves turn-off, every percentage operation and the on/off
                    // state query.
                    var iseId = newLevelDatapoint.IseId;

                    // we try to use OLD_LEVEL
                    var turnOnDatapointIseId = levelDatapoint?.IseId ?? iseId;

                    // queryOnOffState is mapped to an id below but is not part of this action
                    // list.
                    var actions = new List<OperationDatapointNameEnum>
                    {
                        OperationDatapointNameEnum.turnOn,
                        OperationDatapointNameEnum.turnOff,
                        OperationDatapointNameEnum.setPercentage,
                        OperationDatapointNameEnum.incrementPercentage,
                        OperationDatapointNameEnum.decrementPercentage,
                    };

                    // The action and its id mapping are added under the same condition, so
                    // setColorTemperature never appears without an id.
                    if (whiteColorTempIseId is not null)
                    {
                        actions.Add(OperationDatapointNameEnum.setColorTemperature);
                    }

                    // With OLD_LEVEL id 501 and LEVEL id 500, turnOn targets 501 with "true",
                    // while turnOff writes "0" to 500. Without OLD_LEVEL, both use 500, and turnOn
                    // writes "1".
                    var operationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>()
                    {
                        { OperationDatapointNameEnum.turnOn, HasOldLevel ? turnOnDatapointIseId : iseId },
                        { OperationDatapointNameEnum.turnOff, iseId },
                        { OperationDatapointNameEnum.setPercentage, iseId },
                        { OperationDatapointNameEnum.incrementPercentage, iseId },
                        { OperationDatapointNameEnum.decrementPercentage, iseId },
                        { OperationDatapointNameEnum.queryOnOffState, iseId }
                    };

                    if (whiteColorTempIseId is not null)
                    {
                        // whiteColorTempIseId is nullable here, so .Value is read only after the
                        // null check above.
                        operationDatapointIseIds.Add(OperationDatapointNameEnum.setColorTemperature, whiteColorTempIseId.Value);
                    }

                    // ApplianceId falls back to an empty string when the channel has no address.
                    // The description is the channel name with a fixed German prefix.
                    var operatableChannel = new OperatableChannel()
                    {
                        IgnoreChannel = dc.IgnoreChannel,
                        ChannelIseId = dc.IseId,
                        Device = dc.Device,
                        ApplianceId = dc.Address?.CleanApplianceId() ?? "",
                        FriendlyName = dc.Name,
                        FriendlyDescription = $"Gerät: {dc.Name}",
                        Actions = actions,
                        OperationDatapointIseIds = operationDatapointIseIds,
                        Scopes = dc.Scopes,
                        Rooms = dc.Rooms,
                        Trades = dc.Trades,
                        CustomCommandSequences = dc.CustomCommandSequences
                    };

                    // The low-battery id is attached only to the first channel that reaches this
                    // point.
                    if (lowBatIseId != 0)
                    {
                        operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                        // Resetting the id to 0 keeps later channels of the same device from
                        // repeating the low-battery mapping.
                        lowBatIseId = 0;
                    }

                    // For each custom command sequence, its original command is made available as
                    // an action on the channel.
                    foreach (var customCommandSequence in operatableChannel.CustomCommandSequences)
                    {
                        // This is the same list object as Actions (and as the local actions list),
                        // so adding to it changes the channel's actions directly.
                        var operationDatapointNameList = operatableChannel.Actions;
                        // The check keeps an action that is already present, such as turnOn, from
                        // being listed twice.
                        if (!operationDatapointNameList.Contains(customCommandSequence.OriginalCommand))
                        {
                            operationDatapointNameList.Add(customCommandSequence.OriginalCommand);
                        }
                        // TryAdd gives the command the id -1 only if it has no mapping yet.
                        // Built-in operations keep their real datapoint id, and a duplicate
                        // command does not throw.
                        operatableChannel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
                    }

                    // Added only after the low-battery and custom command adjustments, so each
                    // returned channel is complete.
                    operatableChannels.Add(operatableChannel);
                });
            return operatableChannels;
        }

        /// <inheritdoc />
        public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction) => Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();

        /// <inheritdoc />
        public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => valueToFormat;

        #endregion
    }
}
