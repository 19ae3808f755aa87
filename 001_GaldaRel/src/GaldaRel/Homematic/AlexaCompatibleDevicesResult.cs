using GaldaRel.Homematic.Entities;
using GaldaRel.Models.Smarthome.Entertainment.Models;

namespace GaldaRel.Homematic;

/// <summary>
/// The Alexa compatible devices created from the devices of a CCU.
/// </summary>
public class AlexaCompatibleDevicesResult
{
    /// <summary>
    /// The devices exposed to Alexa.
    /// </summary>
    public List<AlexaSmartHomeDevice> SmartHomeDevices { get; set; } = new();

    /// <summary>
    /// The TV channels of the virtual entertainment devices.
    /// </summary>
    public List<EntertainmentDeviceTvChannel> EntertainmentDeviceTvChannels { get; set; } = new();

    /// <summary>
    /// The virtual entertainment devices.
    /// </summary>
    public List<VirtualEntertainmentDevice> VirtualEntertainmentDevices { get; set; } = new();
}
