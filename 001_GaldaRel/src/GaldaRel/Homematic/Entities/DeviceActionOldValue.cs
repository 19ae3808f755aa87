using GaldaRel.Enums;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// The value of a device before an action was executed on it (read from the CCU when the action needs it).
/// </summary>
public class DeviceActionOldValue
{
    /// <summary>
    /// Gets or sets the old value (the minimum or maximum of the operated datapoints, as the action requests).
    /// </summary>
    public decimal OldValue { get; set; }

    /// <summary>
    /// Gets or sets the error that occurred while reading the old value.
    /// </summary>
    public DeviceActionResultEnum DeviceActionError { get; set; } = DeviceActionResultEnum.None;
}
