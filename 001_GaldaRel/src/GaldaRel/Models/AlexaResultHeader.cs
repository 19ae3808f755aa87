namespace GaldaRel.Models;

/// <summary>
/// The header of a result returned to Alexa.
/// </summary>
public class AlexaResultHeader
{
    // TODO(area C): members and implementation (see the callers)
}
