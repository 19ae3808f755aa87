namespace GaldaRel.Models.Configuration;

/// <summary>
/// One transformation step of a configured custom command sequence.
/// </summary>
public class CustomCommandSequenceTransformation
{
    // TODO(area B): members and implementation (see the callers)
}
