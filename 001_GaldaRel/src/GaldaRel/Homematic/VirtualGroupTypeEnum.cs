namespace GaldaRel.Homematic;

/// <summary>
/// Representes the virtual room groups used by Amazon Alexa
/// </summary>
public enum VirtualGroupTypeEnum
{
        /// <summary>
        /// None is zero, so an unset group type means no virtual group.
        /// </summary>
        None = 0,
        Lights = 1,
        Heater = 2,
        Louvres = 3
}
