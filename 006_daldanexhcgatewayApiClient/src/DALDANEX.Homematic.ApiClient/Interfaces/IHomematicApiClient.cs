using DALDANEX.Homematic.ApiClient.Models.XmlApi;

namespace DALDANEX.Homematic.ApiClient.Interfaces;

/// <summary>
/// Client of the XML-API add-on of a Homematic CCU.
/// </summary>
public interface IHomematicApiClient
{
    /// <summary>
    /// Reads the installed version of the XML-API (version.cgi).
    /// </summary>
    /// <param name="host">The host name or address of the CCU.</param>
    /// <param name="username">The user of the CCU authentication, empty if it is not enabled.</param>
    /// <param name="password">The password of the CCU authentication.</param>
    /// <returns>The result status and the installed version.</returns>
    Task<XmlApiInstalledVersionResult> GetXmlApiVersion(string host, string username, string password);

    /// <summary>
    /// Reads the tokens registered at the XML-API 2.x (tokenlist.cgi).
    /// </summary>
    /// <param name="host">The host name or address of the CCU.</param>
    /// <param name="sid">A session id of the CCU web interface or a registered token.</param>
    /// <param name="username">The user of the CCU authentication, empty if it is not enabled.</param>
    /// <param name="password">The password of the CCU authentication.</param>
    /// <returns>The result status and the registered tokens.</returns>
    Task<XmlApiTokenListResult> GetRegisteredTokens(string host, string sid, string username, string password);

    /// <summary>
    /// Registers a new token at the XML-API 2.x (tokenregister.cgi).
    /// </summary>
    /// <param name="description">The description of the new token.</param>
    /// <param name="host">The host name or address of the CCU.</param>
    /// <param name="sid">A session id of the CCU web interface.</param>
    /// <param name="username">The user of the CCU authentication, empty if it is not enabled.</param>
    /// <param name="password">The password of the CCU authentication.</param>
    /// <returns>The result status and the new token.</returns>
    Task<XmlApiCreateTokenResult> CreateXmlApiToken(string description, string host, string sid, string username, string password);
}
