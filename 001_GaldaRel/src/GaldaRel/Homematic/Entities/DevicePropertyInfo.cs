using GaldaRel.Homematic.Entities.Attributes.Base;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// Encapsulates all HomematicPropertyAttributes that are present for a device state property getter method
/// </summary>
public class DevicePropertyInfo
{
    /// <summary>
    /// Whether this property can be operated (to devices in Homematic or whatsoever)
    /// </summary>
    public bool CanOperate { get; set; }

    /// <summary>
    /// Whether this property can be queried (usually from other devices in Homematic)
    /// </summary>
    public bool CanQueryValue { get; set; }
    
    /// <summary>
    /// Whether the linked datapoint in Homematic can be turned on (usually with value 'true')
    /// </summary>
    public bool CanTurnOn { get; set; }

    /// <summary>
    /// Overrides the value to set when the datapoint shall be turned on
    /// </summary>
    public string? TurnOnValue { get; set; }
    
    /// <summary>
    /// Whether the linked datapoint in Homematic can be turned off (usually with value 'false')
    /// </summary>
    public bool CanTurnOff { get; set; }
    
    /// <summary>
    /// Overrides the value to set when the datapoint shall be turned off
    /// </summary>
    public string? TurnOffValue { get; set; }
    
    /// <summary>
    /// Whether the linked datapoint in Homematic can be turned on with a coefficient that determines the level
    /// </summary>
    public bool CanTurnOnWithLevel { get; set; }
    
    /// <summary>
    /// Overrides the value to set when the datapoint shall be turned on with a level
    /// </summary>
    public string? TurnOnWithLevelValue { get; set; }

    /// <summary>
    /// The encapsulated homematic property attribute (e.g. can be an attribute that came from a default one)
    /// </summary>
    public HomematicPropertyAttribute? PropertyAttribute { get; set; }
}
