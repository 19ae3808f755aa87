using DALDANEX.Homematic.ApiClient.Enumerations;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The result of the request for the installed XML-API version.
/// </summary>
public class XmlApiInstalledVersionResult
{
    /// <summary>
    /// The result status.
    /// </summary>
    public XmlApiResultStatus ResultStatus { get; set; }

    /// <summary>
    /// The installed version, 0 if it could not be read.
    /// </summary>
    public decimal InstalledVersion { get; set; }
}
