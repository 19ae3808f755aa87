using GaldaRel.Enums;

namespace GaldaRel.Homematic.Entities.Attributes;

/// <summary>
/// Implementation of WindowBlind as a <see cref="HomematicPropertyAttribute"/>
/// </summary>
public partial class WindowBlindAttribute
{
    /// <summary>
    /// <see cref="IEnumerable{T}"/> of the changeable device modes and their <see cref="HomematicDeviceActionValueType" />.
    /// This is empty for <see cref="WindowBlindAttribute"/>.
    /// </summary>
    public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction) => Enumerable.Empty<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)>();

    /// <summary>
    /// Implementation of the switch case for additional DeviceActions which are relevant for the Homematic <see cref="DeviceAttribute"/>
    /// This will be empty for <see cref="WindowBlindAttribute"/> object types.
    /// </summary>
    /// <param name="valueType">Enum of Type <see cref="HomematicDeviceActionValueType"/> with all possible value types of a device action</param>
    /// <param name="valueToFormat">String which is containing the value which will be dedicated in the switch statement</param>
    /// <returns>The formatted String, depending on the chosen value type</returns>
    public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat) => valueToFormat;
}
