namespace GaldaRel.Models;

/// <summary>
/// The Cologne phonetics (Kölner Phonetik) of words.
/// </summary>
public static class ColognePhonetic
{
    // TODO(area C): members and implementation (see the callers)
}
