/*
 * Lists the kinds of level parameter; None is member zero and so the default.
 */
namespace GaldaRel.Homematic.Enums;

public enum DeviceLevelParameterTypeEnum
{
    None,
    Percent,
    Degree,
}
