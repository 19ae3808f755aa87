namespace GaldaRel.Enums;

/// <summary>
/// The names of configuration sections.
/// </summary>
public enum ConfigSectionNamesEnum
{
    // TODO(area D): members and values beyond those the callers use
}
