using DALDANEX.GaldaRel.ApiClient.Enumerations;
using System.Collections.Generic;
using System.Linq;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway;

/// <summary>
/// The delete devices result.
/// </summary>
public class DeleteDevicesRequestResult
{
    /// <summary>
    /// The status.
    /// </summary>
    public DeleteDeviceRequestStatus Status { get; set; }

    /// <summary>
    /// The content submitted by the gateway.
    /// </summary>
    public string[] SubmittedGatewayContent { get; set; } = new List<string>().ToArray();

    /// <summary>
    /// The status details
    /// </summary>
    public string StatusDetails { get; set; }

    /// <summary>
    /// The number of devices to delete
    /// </summary>
    public int NumberOfDevicesToDelete { get; set; }

    /// <summary>
    /// The number of deleted devices
    /// </summary>
    public int NumberOfDeletedDevices { get; set; }

    /// <summary>
    /// The list of deleted devices
    /// </summary>
    public IEnumerable<DeletableDevice> DeletedDevices { get; set; }
}
