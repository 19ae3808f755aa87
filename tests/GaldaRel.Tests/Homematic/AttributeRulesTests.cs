/*
 * Checks which Alexa properties each Homematic attribute class reports for an action request or a
 * CCU event key. Each test builds a one-channel device with chosen datapoints, asks the attribute
 * for its report properties and renders each as "Interface.property#instance=JSON". A property
 * with a fixed value is rendered as it is. Any other property takes its value from a dictionary
 * keyed by datapoint ise id, which plays the part of the CCU read. The blind test also maps a mode
 * back to the level it was derived from.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using Newtonsoft.Json;
using Xunit;
using static GaldaRel.Enums.HomematicDeviceActionRequestEnum;
using static GaldaRel.Homematic.Enums.DeviceChannelDatapointType;

namespace GaldaRel.Tests.Homematic;

/// <summary>
/// The Alexa properties each attribute family reports for an action or a CCU event (as the gateway reports them: every
/// property with a fixed value or with the CCU value of its datapoint), on one small channel per family.
/// </summary>
public class AttributeRulesTests
{
    private static Channel Channel(DeviceChannelTypeEnum type, params (DeviceChannelDatapointType Type, int IseId)[] datapoints)
    {
        // The channel is created first and its Datapoints are assigned afterwards, because each
        // Datapoint is constructed with the channel it belongs to.
        var channel = new Channel(null) { Type = type, IseId = 1, Address = "ABC0000001:1" };
        channel.Datapoints = datapoints.Select(d => new Datapoint(channel) { Type = d.Type, IseId = d.IseId }).ToList();
        return channel;
    }

    /// <returns>"Interface.property#instance=JSON value" of every reported property</returns>
    private static string[] Report(HomematicPropertyAttribute attribute, Channel channel, HomematicDeviceActionRequestEnum request, string eventKey,
                                   string newValue, Dictionary<int, string> ccuValues)
    {
        // NewValue carries the value of the action. In the TurnOn and TurnOff cases it is null, so
        // the expected state there cannot come from NewValue.
        var action = new DeviceAction(null, null, request, "") { NewValue = newValue };
        var reported = new List<string>();
        // The channel is passed as a one-element collection, the shape GetReportPropertiesOnAction
        // takes.
        foreach (var property in attribute.GetReportPropertiesOnAction(action, [channel], eventKey))
        {
            if (property.ReportPropertyValueAsFixedValue == null)
            {
                // A property whose datapoint has no ise id, or no entry in ccuValues, is skipped
                // rather than reported with a default. For example, the dimmer's OldLevel
                // datapoint 32 is given no value.
                if (property.GetPropertyValueIseId is not { } iseId || !ccuValues.TryGetValue(iseId, out var value))
                {
                    continue;
                }

                // The string is set as if it had been read from the CCU; the value is then read
                // back through ValueToReport.
                property.SetIseValueFromString(value);
            }

            // The '#' and instance are appended only when Instance is set, as in
            // "Alexa.ModeController.mode#Blinds.Position". ValueToReport is JSON-serialized, so
            // strings appear quoted, numbers bare and setpoints as objects.
            reported.Add($"{property.AlexaInterface.AlexaApiValue()}.{property.PropertyName}{(property.Instance == null ? "" : "#" + property.Instance)}"
                         + $"={JsonConvert.SerializeObject(property.ValueToReport)}");
        }

        return reported.ToArray();
    }

    /// <summary>
    /// "true" and "0" both count as CCU state values. A TurnOnRequest with no value still reports
    /// ON.
    /// </summary>
    [Theory]
    [InlineData(ProActivelyReport, "true", "ON")]
    [InlineData(ProActivelyReport, "0", "OFF")]
    [InlineData(QueryStateRequest, "false", "OFF")]
    [InlineData(TurnOnRequest, null, "ON")]
    public void SwitchReportsPowerStateOfState(HomematicDeviceActionRequestEnum request, string state, string powerState)
    {
        // Ise id 11 is the key the CCU dictionary fills for the State datapoint.
        var channel = Channel(DeviceChannelTypeEnum.Switch, (State, 11));

        Assert.Equal([$"Alexa.PowerController.powerState=\"{powerState}\""],
                     Report(new SwitchAttribute(), channel, request, "STATE", state, new() { [11] = state }));
    }

    /// <summary>
    /// Brightness is the level times 100, for example 0.750000 gives 75, and a level of 0 gives
    /// OFF. A TurnOffRequest with no level reports OFF and 0.
    /// </summary>
    [Theory]
    [InlineData(ProActivelyReport, "0.750000", "ON", 75)]
    [InlineData(ProActivelyReport, "0.000000", "OFF", 0)]
    [InlineData(TurnOffRequest, null, "OFF", 0)]
    public void DimmerReportsPowerStateAndBrightnessOfLevel(HomematicDeviceActionRequestEnum request, string level, string powerState, int brightness)
    {
        var channel = Channel(DeviceChannelTypeEnum.Dimmer, (Level, 31), (OldLevel, 32));

        Assert.Equal([$"Alexa.PowerController.powerState=\"{powerState}\"", $"Alexa.BrightnessController.brightness={brightness}"],
                     Report(new DimmerAttribute(), channel, request, "LEVEL", level, new() { [31] = level }));
    }

    /// <summary>
    /// Control mode "1" with a setpoint of 4.5 expects OFF and HEAT, while "0" with 17.0 expects ON
    /// and AUTO. The expected JSON embeds the CCU text verbatim, so "21.500000" must keep its
    /// trailing zeros.
    /// </summary>
    [Theory]
    [InlineData("SET_TEMPERATURE", "21.500000", "0", "ON", null)]
    [InlineData("CONTROL_MODE", "4.5", "1", "OFF", "HEAT")]
    [InlineData("CONTROL_MODE", "17.0", "0", "ON", "AUTO")]
    public void ThermostatReportsSetpointPowerModeAndTemperature(string eventKey, string setTemperature, string controlMode, string powerState, string mode)
    {
        var channel = Channel(DeviceChannelTypeEnum.ClimateControl, (ActualTemperature, 51), (SetTemperature, 52), (ControlMode, 53));
        // The actual temperature is the same in every case; only the setpoint and the control mode
        // vary.
        var ccu = new Dictionary<int, string> { [51] = "20.500000", [52] = setTemperature, [53] = controlMode };

        var expected = new List<string>
        {
            $"Alexa.PowerController.powerState=\"{powerState}\"",
            $"Alexa.ThermostatController.targetSetpoint={{\"value\":{setTemperature},\"scale\":\"CELSIUS\"}}",
            "Alexa.TemperatureSensor.temperature={\"value\":20.500000,\"scale\":\"CELSIUS\"}"
        };
        // Assert.Equal compares in order, so the mode goes between the setpoint and the
        // temperature.
        if (mode != null)
        {
            // a SET_TEMPERATURE event reports no mode
            expected.Insert(2, $"Alexa.ThermostatController.thermostatMode=\"{mode}\"");
        }

        Assert.Equal(expected, Report(new ThermostatAttribute(), channel, ProActivelyReport, eventKey, setTemperature, ccu));
    }

    /// <summary>
    /// The level maps to a mode, a toggle and a range: 1 gives Up, ON and 100; 0 gives Down, OFF
    /// and 0; 0.50 gives Between, ON and 50.
    /// </summary>
    [Theory]
    [InlineData("1", "Position.Up", "ON", 100)]
    [InlineData("0", "Position.Down", "OFF", 0)]
    [InlineData("0.50", "Position.Between", "ON", 50)]
    public void BlindReportsModeToggleAndRangeOfLevelAndSetsTheLevelOfAMode(string level, string mode, string toggleState, int range)
    {
        var attribute = new WindowBlindAttribute();
        var channel = Channel(DeviceChannelTypeEnum.Blind, (Level, 71));

        Assert.Equal([$"Alexa.ModeController.mode#Blinds.Position=\"{mode}\"", $"Alexa.ToggleController.toggleState#Obvezo.Setting.Opening=\"{toggleState}\"",
                      $"Alexa.RangeController.rangeValue#Blind.Lift={range}"],
                     Report(attribute, channel, ProActivelyReport, "LEVEL", level, new() { [71] = level }));
        // ModeValue must give back the exact level text the test fed in, for example
        // "Position.Between" gives "0.50".
        Assert.Equal(level, attribute.ModeValue(mode, null, null));
    }
}
