using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// An action requested for a device: the request, its instance and parameters, resolved against the gateway.
/// It carries the state of the action through the operate pipeline of <see cref="AlexaSmartHomeDevice"/>
/// (parameters, new and old values, the ise ids and values to send, the properties to report).
/// </summary>
public class DeviceAction
{
    /// <summary>
    /// None here means the action has no error of its own, so the getter falls back to the error of
    /// ActionValues.
    /// </summary>
    private DeviceActionResultEnum _deviceActionError;

    /// <summary>
    /// Creates the action for a request on a gateway.
    /// </summary>
    /// <param name="gateway">The gateway of the user the device belongs to.</param>
    /// <param name="logger">The logger of the request.</param>
    /// <param name="deviceActionRequest">The requested action.</param>
    /// <param name="instance">The instance of the requested controller (range, mode, toggle), may be empty.</param>
    public DeviceAction(ICcuGateway gateway, ILogger logger, HomematicDeviceActionRequestEnum deviceActionRequest, string instance)
    {
        Gateway = gateway;
        Logger = logger;
        DeviceActionRequest = deviceActionRequest;
        Instance = instance;

        // HomematicDeviceAction is derived from DeviceActionRequest, so this check must come after
        // the assignment above. The error is set only here. Changing DeviceActionRequest later
        // neither sets nor clears it, even when the new request maps to a different Homematic
        // action.
        if (HomematicDeviceAction == HomematicDeviceActionEnum.none)
        {
            DeviceActionError = DeviceActionResultEnum.UnsupportedTargetSetting;
        }
    }

    /// <summary>
    /// The gateway of the user the device belongs to.
    /// </summary>
    [JsonIgnore]
    public ICcuGateway Gateway { get; }

    /// <summary>
    /// The logger of the request.
    /// </summary>
    [JsonIgnore]
    public ILogger Logger { get; }

    /// <summary>
    /// The requested action. An attribute may redirect it (a mode of a remote control becomes a turn on/off).
    /// </summary>
    public HomematicDeviceActionRequestEnum DeviceActionRequest { get; set; }

    /// <summary>
    /// The Homematic action of the request; it names the operation datapoint of the channels.
    /// </summary>
    public HomematicDeviceActionEnum HomematicDeviceAction => DeviceActionRequest switch
    {
        HomematicDeviceActionRequestEnum.TurnOnRequest => HomematicDeviceActionEnum.turnOn,
        HomematicDeviceActionRequestEnum.TurnOffRequest => HomematicDeviceActionEnum.turnOff,
        HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => HomematicDeviceActionEnum.setTargetTemperature,
        HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => HomematicDeviceActionEnum.incrementTargetTemperature,
        HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => HomematicDeviceActionEnum.decrementTargetTemperature,
        HomematicDeviceActionRequestEnum.SetPercentageRequest => HomematicDeviceActionEnum.setPercentage,
        HomematicDeviceActionRequestEnum.IncrementPercentageRequest => HomematicDeviceActionEnum.incrementPercentage,
        HomematicDeviceActionRequestEnum.DecrementPercentageRequest => HomematicDeviceActionEnum.decrementPercentage,
        HomematicDeviceActionRequestEnum.QueryStateRequest => HomematicDeviceActionEnum.queryState,
        HomematicDeviceActionRequestEnum.ChangeChannelRequest => HomematicDeviceActionEnum.changeChannel,
        HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => HomematicDeviceActionEnum.setColorTemperature,
        HomematicDeviceActionRequestEnum.SetColorRequest => HomematicDeviceActionEnum.setColor,
        HomematicDeviceActionRequestEnum.SetRangeValueRequest => HomematicDeviceActionEnum.setRangeValue,
        HomematicDeviceActionRequestEnum.DecrementRangeValueRequest => HomematicDeviceActionEnum.decrementRangeValue,
        HomematicDeviceActionRequestEnum.IncrementRangeValueRequest => HomematicDeviceActionEnum.incrementRangeValue,
        HomematicDeviceActionRequestEnum.SetModeRequest
            or HomematicDeviceActionRequestEnum.SetThermostatModeRequest => HomematicDeviceActionEnum.setMode,
        HomematicDeviceActionRequestEnum.ToggleRequest
            or HomematicDeviceActionRequestEnum.TurnOnToggleRequest
            or HomematicDeviceActionRequestEnum.TurnOffToggleRequest => HomematicDeviceActionEnum.toggle,
        _ => HomematicDeviceActionEnum.none
    };

    /// <summary>
    /// The increments and decrements are calculated from the current value of the device, which has to be read first.
    /// </summary>
    public bool MustReadOldValueBeforeSetNewValue => DeviceActionRequest is HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
                                                         or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
                                                         or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
                                                         or HomematicDeviceActionRequestEnum.DecrementPercentageRequest
                                                         or HomematicDeviceActionRequestEnum.IncrementRangeValueRequest
                                                         or HomematicDeviceActionRequestEnum.DecrementRangeValueRequest;

    /// <summary>
    /// The instance of the requested controller (range, mode, toggle), may be empty.
    /// </summary>
    public string Instance { get; set; }

    /// <summary>
    /// The first error of the action; an error of the <see cref="ActionValues"/> counts as well.
    /// </summary>
    public DeviceActionResultEnum DeviceActionError
    {
        // The action's own error wins, and the error of ActionValues shows through only while the
        // own error is None. For example, an own UnsupportedTargetSetting hides an
        // UnsupportedOperation raised by CalculateNewValues. Setting the own error back to None
        // makes the latter visible again instead of clearing it.
        get => _deviceActionError != DeviceActionResultEnum.None ? _deviceActionError : ActionValues.DeviceActionError;
        set => _deviceActionError = value;
    }

    /// <summary>
    /// The old, current and new values of the operation datapoints.
    /// </summary>
    public DeviceActionValues ActionValues { get; } = new();

    /// <summary>
    /// The parameters of the request (value, mode, color parts).
    /// </summary>
    public object[] Parameters { get; set; } = Array.Empty<object>();

    /// <summary>
    /// The scope of the request.
    /// </summary>
    public string Scope { get; set; } = string.Empty;

    /// <summary>
    /// Channels without scope may be operated by the master user.
    /// </summary>
    public bool IncludeEmptyScopeChannelsForMasterUser { get; set; }

    /// <summary>
    /// Nothing is sent to the CCU.
    /// </summary>
    public bool SimulateOnly { get; set; }

    /// <summary>
    /// The value range of the attribute is not checked (switching, modes).
    /// </summary>
    public bool IgnoreValueRange { get; set; }

    /// <summary>
    /// The new value as a string (Homematic notation) or the increment/decrement of the request.
    /// </summary>
    public string NewValue { get; set; }

    /// <summary>
    /// The new value as a decimal.
    /// </summary>
    public decimal NewValueDecimal { get; set; }

    /// <summary>
    /// The new values of the <see cref="ActionValues"/> hold the values to set.
    /// </summary>
    public bool NewValueIsIset { get; set; }

    /// <summary>
    /// The divider that turns the request value into a Homematic value (percent to level).
    /// </summary>
    public decimal NewValueDivider { get; set; } = 1;

    /// <summary>
    /// The value of the request parameter as it is compared with custom command sequences.
    /// </summary>
    public string CommandParameterValue { get; set; } = string.Empty;

    /// <summary>
    /// The highest value of the read channels is the old value.
    /// </summary>
    public bool UseMaxOldValue { get; set; }

    /// <summary>
    /// The lowest value of the read channels is the old value.
    /// </summary>
    public bool UseMinOldValue { get; set; }

    /// <summary>
    /// How the new value is calculated from the old one.
    /// </summary>
    public NewValueCalculationModeEnum ValueCalculationMode { get; set; }

    /// <summary>
    /// Whether the value of the request is added to or subtracted from the old value.
    /// </summary>
    public NewValueCalculationOperationEnum ValueCalculationOperation { get; set; }

    /// <summary>
    /// A new value out of range is corrected instead of refused.
    /// </summary>
    public bool AutoCorrectValueRange { get; set; }

    /// <summary>
    /// How a new value out of range is corrected.
    /// </summary>
    public NewValueAutoCorrectionModeEnum NewValueCorrectionMode { get; set; }

    /// <summary>
    /// The value requested beyond a plain number (the color of a SetColor request).
    /// </summary>
    public object DeviceActionRequestedValue { get; set; }

    /// <summary>
    /// The values of additional device actions, taken from the requested value (the brightness of a requested color).
    /// </summary>
    public Dictionary<HomematicDeviceActionValueType, string> AdditionalDeviceActionValues
    {
        // A new dictionary is built on every read, so entries added to the returned dictionary are
        // not kept. It stays empty unless the requested value is an HsbColor.
        get
        {
            Dictionary<HomematicDeviceActionValueType, string> values = new();

            if (DeviceActionRequestedValue is HsbColor color)
            {
                // The invariant culture writes a fractional brightness with a dot rather than a
                // comma, whatever the culture of the host.
                values[HomematicDeviceActionValueType.Brightness] = color.Brightness.ToString(CultureInfo.InvariantCulture);
            }

            return values;
        }
    }

    /// <summary>
    /// Ise ids set before the operation datapoint (auto/manu mode of a thermostat).
    /// </summary>
    public string PrependIseIds { get; set; } = string.Empty;

    /// <summary>
    /// The values of the <see cref="PrependIseIds"/>.
    /// </summary>
    public string PrependIseIdValues { get; set; } = string.Empty;

    /// <summary>
    /// The format of the value of the operation datapoint.
    /// </summary>
    public string ValueFormatString { get; set; } = string.Empty;

    /// <summary>
    /// The value sent to the operation datapoint.
    /// </summary>
    public string DeviceOperationValue { get; set; }

    /// <summary>
    /// Ise ids and values the attribute adds to the operation.
    /// </summary>
    public List<AdditionalDeviceAction> AdditionalDeviceActions { get; set; } = new();

    /// <summary>
    /// The name of the attribute whose properties are reported.
    /// </summary>
    public string PropertyAttributeName { get; set; } = string.Empty;

    /// <summary>
    /// The properties reported after the action.
    /// </summary>
    public List<ReportProperty> ReportPropertiesOnAction { get; set; } = new();

    /// <summary>
    /// The CCU event the report is made for, if any.
    /// </summary>
    [JsonIgnore]
    public HomematicEvent EventSource { get; set; }

    /// <summary>
    /// The channel reported after a command to a virtual entertainment device.
    /// </summary>
    public VirtualEntertainmentChannel VirtualEntertrainmentDeviceFixedReportProperties { get; set; }

    /// <summary>
    /// Writes the value set by the action into the state list of the gateway, as an event of the CCU would.
    /// </summary>
    /// <param name="firstDatapointOfType">Finds the datapoint of a type among the channels.</param>
    /// <param name="deviceChannels">The channels of the device.</param>
    /// <param name="datapointType">The type of the datapoint set by the action.</param>
    /// <param name="datapointName">The name of the datapoint (the event key).</param>
    /// <param name="valueType">The value type of the datapoint.</param>
    public void UpdateDeviceActionState(Func<IEnumerable<Channel>, DeviceChannelDatapointType, Datapoint> firstDatapointOfType, List<Channel> deviceChannels,
                                        DeviceChannelDatapointType datapointType, string datapointName, string valueType)
    {
        // The value actually sent to the operation datapoint wins over the request value, and an
        // empty operation value counts as unset. For example, NewValue 10 with
        // DeviceOperationValue 0.1 writes 0.1.
        string value = string.IsNullOrEmpty(DeviceOperationValue) ? NewValue : DeviceOperationValue;
        Datapoint datapoint = firstDatapointOfType(deviceChannels, datapointType);

        // Nothing is written when simulating, when there is no value, when no datapoint of the
        // type exists, or when the gateway has no state list. The datapoint lookup above still
        // runs in every one of these cases, simulation included.
        if (SimulateOnly || string.IsNullOrEmpty(value) || datapoint == null || Gateway.DeviceStateList == null)
        {
            return;
        }

        // The address falls back to the first channel when the datapoint has no channel, and stays
        // null when the channel list is empty. The event time is UTC.
        HomematicEvent stateEvent = new()
        {
            EventTime = DateTime.UtcNow,
            DeviceAddress = datapoint.Channel?.Address ?? deviceChannels.FirstOrDefault()?.Address,
            EventKey = datapointName,
            EventValue = value,
            EventValueType = valueType
        };

        // The update is made under the user name of the gateway's client configuration, which has
        // to be present here.
        Gateway.DeviceStateList.UpdateDatapointValue(Gateway.ClientConfiguration.Username, stateEvent);
    }
}
