using System.Reflection;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for some enum types 
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// Extension method, used to get the homematic property information for a given <see cref="DeviceTypeEnum"/> enum value.
    /// </summary>
    /// <param name="deviceType">The device type.</param>
    /// <returns>
    /// A <see cref="DevicePropertyInfo"/> class instance if an HomematicPropertyAttribut is associated with enum value; otherwise <c>null</c>
    /// </returns>
    public static DevicePropertyInfo GetHomematicPropertyInfo(this DeviceTypeEnum deviceType)
    {
        // The enum member is looked up by name. A value with no named member, such as a cast
        // integer, finds no member and yields null.
        var memInfos = deviceType.GetType().GetTypeInfo().GetMember(deviceType.ToString());

        if (memInfos == null || memInfos.Length == 0)
        {
            return null;
        }

        // Only the first matching member is inspected. The result is null when no
        // HomematicPropertyAttribute is attached.
        var attribute = memInfos[0].GetCustomAttribute<HomematicPropertyAttribute>();

        return attribute?.GetPropertyInfo();
    }

    /// <summary>
    /// Returns German phrases for spoken output. An unlisted mode gets the fallback phrase instead
    /// of throwing.
    /// </summary>
    public static string ToSpeakingString(this ThermostateControlModeEnum controlMode)
    {
        return controlMode switch
        {
            ThermostateControlModeEnum.Auto => "Automatik Modus",
            ThermostateControlModeEnum.Manual => "manuellen Modus",
            ThermostateControlModeEnum.Party => "Party Modus",
            ThermostateControlModeEnum.Boost => "Boosting Modus",
            _ => "Unbekannten Modus"
        };
    }
}
