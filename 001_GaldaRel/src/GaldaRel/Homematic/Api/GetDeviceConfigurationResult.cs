using GaldaRel.ConnectedDevices.Configuration.Enumerations;

namespace GaldaRel.Homematic.Api;

/// <summary>
/// Data class, that stores the getconfigfile query result
/// </summary>
public class GetDeviceConfigurationResult
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is success result.
    /// </summary>
    /// <value><c>true</c> if this instance is success result; otherwise, <c>false</c>.</value>
    public bool IsSuccessResult { get; set; }

    /// <summary>
    /// Gets or sets the state of the device configuration API.
    /// </summary>
    /// <value>The state of the device configuration API.</value>
    public DeviceConfigApiStateEnum DeviceConfigApiState { get; set; }

    /// <summary>
    /// Gets or sets the device configuration API error message.
    /// </summary>
    /// <value>The device configuration API error message.</value>
    public string DeviceConfigApiErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the error messages.
    /// </summary>
    /// <value>The error messages.</value>
    public IEnumerable<string> ErrorMessages { get; set; }

    /// <summary>
    /// Tells wether an empty default stream should be created
    /// </summary>
    /// <value><c>true</c> if [use empty stream]; otherwise, <c>false</c>.</value>
    public bool UseEmptyStream { get; set; }
}
