using DALDANEX.GaldaRel.ApiClient.Enumerations;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway;

/// <summary>
/// The devices to delete result.
/// </summary>
public class DeletableDevice
{
    /// <summary>
    /// The appliance ID
    /// </summary>
    public string ApplianceId { get; set; }

    /// <summary>
    /// The device names
    /// </summary>
    public string Devicenames { get; set; }

    /// <summary>
    /// The status
    /// </summary>
    public DeleteDeviceStatus DeleteDeviceStatus { get; set; }
}
