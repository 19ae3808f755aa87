namespace GaldaRel.XmlRpc;

/// <summary>
/// The debug settings of a gateway: the users and the device/channel addresses whose processing is logged in detail,
/// and the blind slat test device.
/// </summary>
public class GatewayDebugSettings
{
    /// <summary>
    /// The usernames debug logging is enabled for.
    /// </summary>
    public List<string> Users { get; set; } = new();

    /// <summary>
    /// The device or channel addresses (or appliance ids) debug logging is enabled for; an entry also covers
    /// every address that starts with it (a device address covers its channels).
    /// </summary>
    public List<string> Addresses { get; set; } = new();

    /// <summary>
    /// Adds a slat device to every blind, even to those without slat datapoint.
    /// </summary>
    public bool AddSlatsToBlinds { get; set; }

    /// <summary>
    /// The ise id operated by the slat devices added by <see cref="AddSlatsToBlinds"/>.
    /// </summary>
    public int AddedSlatsDeviceIseId { get; set; }

    /// <summary>
    /// Returns whether debug logging is enabled for the device/channel address or appliance id.
    /// </summary>
    public bool EnabledFor(string address)
    {
        return !string.IsNullOrEmpty(address) &&
               Addresses.Any(a => !string.IsNullOrEmpty(a) && address.StartsWith(a, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns whether debug logging is enabled for the user.
    /// </summary>
    public bool EnabledForUser(string username)
    {
        return !string.IsNullOrEmpty(username) && Users.Contains(username, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns whether debug logging is enabled for the user or for the device/channel address.
    /// </summary>
    public bool EnabledForUserOrChannel(string username, string address)
    {
        return EnabledForUser(username) || EnabledFor(address);
    }
}
