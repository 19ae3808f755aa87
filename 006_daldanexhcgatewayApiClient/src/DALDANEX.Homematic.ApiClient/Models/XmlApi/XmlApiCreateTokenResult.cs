using DALDANEX.Homematic.ApiClient.Enumerations;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The result of the registration of a new XML-API token.
/// </summary>
public class XmlApiCreateTokenResult
{
    /// <summary>
    /// The result status.
    /// </summary>
    public XmlApiResultStatus ResultStatus { get; set; }

    /// <summary>
    /// The new token, null if none was registered.
    /// </summary>
    public string Token { get; set; }
}
