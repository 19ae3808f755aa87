using DALDANEX.Homematic.ApiClient.Enumerations;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The result of the request for the registered XML-API tokens.
/// </summary>
public class XmlApiTokenListResult
{
    /// <summary>
    /// The result status.
    /// </summary>
    public XmlApiResultStatus ResultStatus { get; set; }

    /// <summary>
    /// The registered tokens, empty if they could not be read.
    /// </summary>
    public List<XmlApiToken> Tokens { get; set; } = new();
}
