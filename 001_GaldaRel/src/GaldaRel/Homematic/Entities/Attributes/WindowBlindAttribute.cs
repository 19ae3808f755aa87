/*
 * Describes how a blind device is driven and reported. Capability flags and value strings
 * translate requests into level strings between "0" and "1": on is "1", off is "0", and the modes
 * Up, Down and Between map to "1", "0" and "0.50". GetCapabilities turns the operatable channels
 * built in GetOperatableChannels into a deduplicated capability list. After an action,
 * UpdateStatelistAfterDeviceAction writes the new level into the state.
 * GetReportPropertiesOnAction turns that same value into mode, toggle, lift and slat reports. The
 * instance names "Blinds.Position", "Obvezo.Setting.Opening", "Blind.Lift" and "Blind.Slat" must
 * match across both parts of the class.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;

namespace GaldaRel.Homematic.Entities.Attributes;

/// <summary>
/// Implementation of WindowBlind as a <see cref="HomematicPropertyAttribute"/>
/// </summary>
[AttributeUsage(AttributeTargets.Field)]

public partial class WindowBlindAttribute : HomematicPropertyAttribute
{
    public override bool HandlesMultipleChannels => true;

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
    /// The level is handled as a fraction: MaximumValue is 1 for the percent and range requests,
    /// and the on and off values are "1" and "0".
    /// </summary>
    public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;

    /// <summary>
    /// The same strings come out of ModeValue for Position.Up and Position.Down and out of
    /// ToggleValue, so every path writes the same level ends.
    /// </summary>
    public override string TurnOnValue => "1";
    /// <summary>
    /// Matching ignores case, so "position.between" gives "0.50". Any mode not listed gives an
    /// empty string.
    /// </summary>
    public override string ModeValue(string mode, OperatableChannel oc, DeviceAction da) 
    {
        return mode switch
        {
            _ when mode.Equals("Position.Up", StringComparison.OrdinalIgnoreCase) => "1",
            _ when mode.Equals("Position.Down", StringComparison.OrdinalIgnoreCase) => "0",
            _ when mode.Equals("Position.Between", StringComparison.OrdinalIgnoreCase) => "0.50",
            _ => string.Empty,
        };
    }

    public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels) => Enumerable.Empty<AdditionalDeviceAction>();

    /// <summary>
    /// Only the toggle instance registered in GetOperatableChannels produces a value. Any other
    /// instance, or a request other than turn on or turn off, gives an empty string.
    /// </summary>
    public override string ToggleValue(HomematicDeviceActionRequestEnum toggleRequest, string instanceName)
    {
        if (!instanceName.Equals("Obvezo.Setting.Opening", StringComparison.OrdinalIgnoreCase)) return string.Empty;
        return toggleRequest switch
        {
            HomematicDeviceActionRequestEnum.TurnOffToggleRequest => "0",
            HomematicDeviceActionRequestEnum.TurnOnToggleRequest => "1",
            _ => string.Empty,
        };
    }

    public override string AutoModeValue => string.Empty;

    public override string ManuModeValue => string.Empty;

    public override string TurnOffValue => "0";

    public override string TurnOnWithLevelValue => "{0}";

    public override string SetTargetTemperatureValue => "";

    public override string SetPercentageValue => "{0}";
    public override string SetColorTemperatureValue => "{0}";
    public override string SetColorValue => "{0}";
    /// <summary>
    /// Every request, listed or not, returns zero, so the lower bound is 0 throughout.
    /// </summary>
    public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
    {
        HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.TurnOnRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.ProActivelyReport => decimal.Zero,
        HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.SetPercentageRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.IncrementPercentageRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.SetColorRequest => decimal.Zero,
        _ => decimal.Zero,
    };
    /// <summary>
    /// The upper bound is 1 for the on/off, temperature, query, percent and range requests. Colour
    /// requests and any unlisted request, such as SetModeRequest, return 0.
    /// </summary>
    public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest) => deviceRequest switch
    {
        HomematicDeviceActionRequestEnum.TurnOnRequest => decimal.One,
        HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.One,
        HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => decimal.One,
        HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => decimal.One,
        HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.One,
        HomematicDeviceActionRequestEnum.ProActivelyReport => decimal.One,
        HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.One,
        HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.One,
        HomematicDeviceActionRequestEnum.SetPercentageRequest => decimal.One,
        HomematicDeviceActionRequestEnum.IncrementPercentageRequest => decimal.One,
        HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.One,
        HomematicDeviceActionRequestEnum.SetRangeValueRequest => decimal.One,
        HomematicDeviceActionRequestEnum.DecrementRangeValueRequest => decimal.One,
        HomematicDeviceActionRequestEnum.IncrementRangeValueRequest => decimal.One,
        HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.Zero,
        HomematicDeviceActionRequestEnum.SetColorRequest => decimal.Zero,
        _ => decimal.Zero,
    };
    public override string QueryOffStateValue => "0.000000";

    public override string Name => "Rollade";

    public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>() { AlexaSmartHomeDeviceDisplayCategory.InteriorBlind, AlexaSmartHomeDeviceDisplayCategory.ExteriorBlind, AlexaSmartHomeDeviceDisplayCategory.SecuritySystem, AlexaSmartHomeDeviceDisplayCategory.SmartLock, AlexaSmartHomeDeviceDisplayCategory.Other };

    public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>() { AlexaSmartHomeApplianceCategory.InteriorBlind };

    /// <summary>
    /// Blind and ClimateControl channels are scanned in order, taking each channel's first
    /// datapoint of the type. The first datapoint whose IseId is neither null nor 0 is returned,
    /// and null when there is none. For example, a first channel whose Level has IseId 0 is skipped
    /// in favour of the second channel's Level.
    /// </summary>
    private Datapoint FirstDatapointOfType(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
    {
        return deviceChannels
            .Where(dc => dc.Type == DeviceChannelTypeEnum.ClimateControl || dc.Type == DeviceChannelTypeEnum.Blind)
            .Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType))
            .FirstOrDefault(dp => dp?.IseId is not null and not 0);
    }

    /// <summary>
    /// Returns 0 when no datapoint qualifies, so on a device without slats the slat report
    /// properties carry id 0.
    /// </summary>
    private int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
    {
        return FirstDatapointOfType(deviceChannels, datapointType)?.IseId ?? 0;
    }

    public override List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
    {
        // Only channels declaring setRange count as main channels. The blind channels from
        // GetOperatableChannels all declare it.
        var mainChannels = operatableChannels.Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.setRange)).ToList();

        // Slat channels live only in ConnectedChannels and are flattened here so they also yield
        // capabilities.
        var connectedChannels = mainChannels.SelectMany(mc => mc.ConnectedChannels).ToList();

        mainChannels.AddRange(connectedChannels);

        // OrderBy is stable, and this order decides which duplicate survives the grouping at the
        // end.
        var orderedAndFilteredChannels = mainChannels.OrderBy(c => c.ConnectedChannelIndex).ToList();

        // The default capabilities are added first, so they win any duplicate group.
        var capabilities = CapabilityFactory.DefaultCapabilities();

        foreach (var channel in orderedAndFilteredChannels)
        {
            // The three declared modes use the same values that ModeValue converts and that the
            // mode report produces.
            if (channel.TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface.ModeController, out var cdp))
            {
                capabilities.Add(CapabilityFactory.Capability(
                    AlexaSmartHomeInterface.ModeController,
                    new ModeControllerDeviceConfiguration
                    {
                        Ordered = false,
                        SupportedModes = DeviceConfigurationMode.BuildModes(DeviceConfigurationMode.Create(
                              "Position.Up",
                              FriendlyNameResources.Create(FriendlyName.For("de-DE", "Geöffnet"), FriendlyName.For(GlobalAsset.AlexaSetting_Opening))),
                          DeviceConfigurationMode.Create(
                              "Position.Between",
                              FriendlyNameResources.Create(FriendlyName.For("de-DE", "Teilweise geöffnet"), FriendlyName.For(GlobalAsset.AlexaSetting_Opening))),
                          DeviceConfigurationMode.Create(
                              "Position.Down",
                              FriendlyNameResources.Create(FriendlyName.For("de-DE", "Geschlossen"), FriendlyName.For(GlobalAsset.AlexaSetting_Closed))))
                    },
                    true,
                    true,
                    AlexaInterfaceCapabilityName.modeAction
                ).WithResources(cdp.CapabilityResources).WithSemantics(cdp.Semantics).ForInstance(cdp.InstanceName));
            }

            if (channel.TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface.ToggleController, out cdp))
            {
                capabilities.Add(CapabilityFactory.Capability(AlexaSmartHomeInterface.ToggleController, null, true, true, AlexaInterfaceCapabilityName.toggleAction).WithResources(cdp.CapabilityResources).WithSemantics(cdp.Semantics).ForInstance(cdp.InstanceName));
            }

            // The range is declared as 0 to 100 percent in steps of 1, while the device level is a
            // fraction. The lift and slat reports multiply by 100 to match.
            if (channel.TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface.RangeController, out cdp))
            {
                capabilities.Add(CapabilityFactory.Capability(AlexaSmartHomeInterface.RangeController, new RangeControllerDeviceConfiguration
                {
                    UnitOfMeasure = "Alexa.Unit.Percent",
                    SupportedRange = new RangeControllerSupportedRange
                    {
                        MaximumValue = 100,
                        MinimumValue = 0,
                        Precision = 1,
                    },
                    Presets = cdp.Presets
                },
                true,
                true,
                AlexaInterfaceCapabilityName.rangeAction
            ).WithResources(cdp.CapabilityResources).WithSemantics(cdp.Semantics).ForInstance(cdp.InstanceName));
            }
        }

        // Capabilities are grouped by type, interface, version and instance, with an empty
        // instance keyed as "NONE", and the first of each group is kept. For example, two blind
        // channels that both register "Blind.Lift" leave only the first channel's range
        // capability.
        var finalCapabilities = capabilities.GroupBy(
            c => new { c.CapabilityType, c.CapabilityInterface, c.Version, CapabilityInstance = string.IsNullOrEmpty(c.CapabilityInstance) ? "NONE" : c.CapabilityInstance }
        ).Select(
            i => i.FirstOrDefault()
        ).Where(i => i != null).ToList();

        return finalCapabilities;
    }

    public override void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction, List<Channel> deviceChannels)
    {
        // A query leaves the state untouched. Every other request writes the new value to the
        // Level datapoint chosen by FirstDatapointOfType, as "LEVEL" of type "double".
        switch (deviceAction.DeviceActionRequest)
        {
            case HomematicDeviceActionRequestEnum.QueryStateRequest:
                break;

            default:
                deviceAction.UpdateDeviceActionState(FirstDatapointOfType, deviceChannels, DeviceChannelDatapointType.Level, "LEVEL", "double");
                break;
        }
    }

    public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
    {
        var reportProperties = new List<ReportProperty>();

        // Each listed request yields the same five report properties built from the new value. Any
        // other request returns an empty list.
        switch (deviceAction.DeviceActionRequest)
        {
            case HomematicDeviceActionRequestEnum.TurnOnRequest:
            case HomematicDeviceActionRequestEnum.TurnOffRequest:
            case HomematicDeviceActionRequestEnum.SetPercentageRequest:
            case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.ProActivelyReport:
            case HomematicDeviceActionRequestEnum.QueryStateRequest:
            case HomematicDeviceActionRequestEnum.SetRangeValueRequest:
            case HomematicDeviceActionRequestEnum.DecrementRangeValueRequest:
            case HomematicDeviceActionRequestEnum.IncrementRangeValueRequest:
            case HomematicDeviceActionRequestEnum.SetModeRequest:
            case HomematicDeviceActionRequestEnum.ToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOffToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOnToggleRequest:
                {
                    var action = deviceAction.DeviceActionRequest;
                    var newValueString = deviceAction.NewValue;

                    // The mode maps exactly 1 to Position.Up and exactly 0 to Position.Down. Any
                    // other value, such as 0.5, maps to Position.Between, mirroring ModeValue.
                    var rp = new ReportProperty(action, AlexaSmartHomeInterface.ModeController, "mode", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o == decimal.One ? "Position.Up" : ((decimal)o == decimal.Zero ? "Position.Down" : "Position.Between")).ForInstance("Blinds.Position");
                    rp.SetIseValueFromString(newValueString);
                    reportProperties.Add(rp);

                    // Any level above zero reports ON, so 0.01 is ON and only exactly 0 is OFF.
                    var rp2 = new ReportProperty(action, AlexaSmartHomeInterface.ToggleController, "toggleState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > decimal.Zero ? "ON" : "OFF").ForInstance("Obvezo.Setting.Opening");
                    rp2.SetIseValueFromString(newValueString);
                    reportProperties.Add(rp2);

                    // The lift fraction is scaled to an integer percent. Convert.ToInt32 rounds
                    // half to even, so 0.125 gives 12.5 and then 12, while 0.135 gives 14.
                    var rp3 = new ReportProperty(action, AlexaSmartHomeInterface.RangeController, "rangeValue", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)).ForInstance("Blind.Lift");
                    rp3.SetIseValueFromString(newValueString);
                    reportProperties.Add(rp3);

                    // Slat
                    var rp_slat = new ReportProperty(action, AlexaSmartHomeInterface.RangeController, "rangeValue", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.LevelSlats), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)).ForInstance("Blind.Slat");
                    // The slat reports take their ids from the LevelSlats and LevelSlats2
                    // datapoints, but their value is the same NewValue used for the lift.
                    rp_slat.SetIseValueFromString(newValueString);
                    reportProperties.Add(rp_slat);

                    // This second slat property uses LevelSlats2 and shares the "Blind.Slat"
                    // instance with the first.
                    var rp_slat2 = new ReportProperty(action, AlexaSmartHomeInterface.RangeController, "rangeValue", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.LevelSlats2), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)).ForInstance("Blind.Slat");
                    rp_slat2.SetIseValueFromString(newValueString);
                    reportProperties.Add(rp_slat2);
                    
                    break;
                }
        }

        return reportProperties;
    }

    public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
    {
        // Uses the same filter as BlindControlChannels, so every valid channel gets a main
        // operatable channel.
        return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.Blind || dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList();
    }
    /// <summary>
    /// Returns an empty list when the channel has no slat datapoints. GetOperatableChannels uses
    /// that emptiness to decide whether to build a slat channel.
    /// </summary>
    private static List<Datapoint> BlindSlatDatapoints(Channel channel)
    {
        return channel.Datapoints.Where(dp => dp.Type.Equals(DeviceChannelDatapointType.LevelSlats) || dp.Type.Equals(DeviceChannelDatapointType.LevelSlats2)).ToList();
    }

    private static List<Channel> BlindControlChannels(IEnumerable<Channel> channels)
    {
        return channels.Where(c => c.Type.Equals(DeviceChannelTypeEnum.Blind) || c.Type.Equals(DeviceChannelTypeEnum.ClimateControl)).ToList();
    }
}
