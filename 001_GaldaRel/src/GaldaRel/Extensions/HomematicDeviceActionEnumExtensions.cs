using GaldaRel.Enums;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for the <see cref="HomematicDeviceActionEnum"/>
/// </summary>
public static class HomematicDeviceActionEnumExtensions
{
    /// <summary>
    /// Gets the operation datapoint of an operable channel that a device action sets (the counterpart of the operation datapoint names).
    /// </summary>
    /// <param name="deviceAction">The device action.</param>
    /// <returns>The operation datapoint name, or <see cref="OperationDatapointNameEnum.none"/> when the action sets no datapoint</returns>
    public static OperationDatapointNameEnum ToOperationDatapointName(this HomematicDeviceActionEnum deviceAction)
    {
        return deviceAction switch
        {
            HomematicDeviceActionEnum.turnOn => OperationDatapointNameEnum.turnOn,
            HomematicDeviceActionEnum.turnOff => OperationDatapointNameEnum.turnOff,
            HomematicDeviceActionEnum.setTargetTemperature => OperationDatapointNameEnum.setTargetTemperature,
            HomematicDeviceActionEnum.incrementTargetTemperature => OperationDatapointNameEnum.incrementTargetTemperature,
            HomematicDeviceActionEnum.decrementTargetTemperature => OperationDatapointNameEnum.decrementTargetTemperature,
            HomematicDeviceActionEnum.setPercentage => OperationDatapointNameEnum.setPercentage,
            HomematicDeviceActionEnum.incrementPercentage => OperationDatapointNameEnum.incrementPercentage,
            HomematicDeviceActionEnum.decrementPercentage => OperationDatapointNameEnum.decrementPercentage,
            HomematicDeviceActionEnum.setRangeValue => OperationDatapointNameEnum.setRange,
            HomematicDeviceActionEnum.incrementRangeValue => OperationDatapointNameEnum.incrementRange,
            HomematicDeviceActionEnum.decrementRangeValue => OperationDatapointNameEnum.decrementRange,
            HomematicDeviceActionEnum.setColor => OperationDatapointNameEnum.setColor,
            HomematicDeviceActionEnum.setColorTemperature => OperationDatapointNameEnum.setColorTemperature,
            HomematicDeviceActionEnum.queryState => OperationDatapointNameEnum.queryValues,
            HomematicDeviceActionEnum.setMode => OperationDatapointNameEnum.setMode,
            HomematicDeviceActionEnum.toggle => OperationDatapointNameEnum.toggle,
            _ => OperationDatapointNameEnum.none
        };
    }
}
