using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// Represents the currently used capability properties that shall be shared with Amazon Alexa
/// E.g., Name, Preset
/// </summary>
public class DeviceDiscoveryProperties
{
    /// <summary>
    /// The semantics of a certain instance to determine the desired behavior
    /// </summary>
    public AlexaSemantics? Semantics { get; set; }
    
    /// <summary>
    /// The capability resources of an instance of an interface (e.g., name)
    /// </summary>
    public CapabilityResources? CapabilityResources { get; set; }

    /// <summary>
    /// The presets of an instance which are predefined values in that context
    /// </summary>
    public IPreset?[]? Presets { get; set; }

    /// <summary>
    /// The unique instance name for an Alexa interface
    /// E.g., displaying the current color of a color light devicec
    /// </summary>
    public string? InstanceName { get; set; }

    /// <summary>
    /// All additionally resources that might be represented for an instance
    /// E.g., all manual modes like ECO or TURBO for a thermostat
    /// </summary>
    public Dictionary<string, object> AdditionalResources { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}
