namespace DALDANEX.HConnect.Backend.ApiClient.Models;

/// <summary>
/// An information about the router (gateway) sent to the backend.
/// </summary>
public class RouterInformation
{
    /// <summary>
    /// Gets or sets the id of the router (empty for a self-hosted gateway).
    /// </summary>
    public string RouterId { get; set; }

    /// <summary>
    /// Gets or sets the account of the gateway.
    /// </summary>
    public string Account { get; set; }

    /// <summary>
    /// Gets or sets the configuration mode of the gateway ("Router" for the router).
    /// </summary>
    public string ConfigurationMode { get; set; }

    /// <summary>
    /// Gets or sets the version of the gateway.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets the title of the information.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets further details.
    /// </summary>
    public string Details { get; set; }

    /// <summary>
    /// Gets or sets the exception the information is about.
    /// </summary>
    public string Exception { get; set; }
}
