namespace GaldaRel.Controllers;

/// <summary>
/// Adds the XML-API authorization of a user's CCU.
/// </summary>
public interface IXmlApiRouter
{
    // TODO(area G): members (see the callers)
}
