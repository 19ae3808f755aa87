using System.Threading.Tasks;
using DALDANEX.Homematic.ApiClient.Enumerations;

namespace GaldaRel.Controllers;

/// <summary>
/// Adds the XML-API authorization of a user's CCU.
/// </summary>
public interface IXmlApiRouter
{
    /// <summary>
    /// Selects the CCU of the user by its client configuration.
    /// </summary>
    IXmlApiRouter ForUser(string username);

    /// <summary>
    /// Reads or creates the XML-API token of the CCU, using the session id of the authorized CCU url.
    /// </summary>
    Task<(XmlApiResultStatus ConnectionBack, string TokenBack)> AddXmlApiAuthorizationAsync(string authorizedCcuUrl);
}
