using System.Reflection;
using System.Runtime.Serialization;

using AlexaNetLibrary.Entities.Base;

using GaldaRel.Homematic.Enums;
using GaldaRel.XmlRpc.Enums;

namespace HConnectNetCoreLibrary.Extensions;

/// <summary>
/// Extensions of the HConnect .NET Core library (enum values by EnumMember, bool values, device type representation).
/// </summary>
public static class NetCoreLibraryExtensions
{
    /// <summary>
    /// Converts a value read from the CCU into an enum value. The value is matched against the <see cref="EnumMemberAttribute"/>
    /// values of the enum first, then against the names and numeric values of its members.
    /// If nothing matches, <paramref name="defaultValue"/> is returned and <paramref name="invalidateableObject"/> is marked invalid.
    /// </summary>
    /// <typeparam name="T">The enum type.</typeparam>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The value returned when the value cannot be converted.</param>
    /// <param name="invalidateableObject">The object that becomes invalid when the value cannot be converted.</param>
    /// <returns>The enum value.</returns>
    public static T GetEnumValue<T>(this string value, T defaultValue, InvalidateableObjectBase invalidateableObject = null) where T : struct, Enum
    {
        var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
        var text = value ?? string.Empty;

        var field = fields.FirstOrDefault(f => f.GetCustomAttribute<EnumMemberAttribute>()?.Value == text)
                    ?? fields.FirstOrDefault(f => string.Equals(f.GetCustomAttribute<EnumMemberAttribute>()?.Value, text, StringComparison.OrdinalIgnoreCase));
        if (field != null)
        {
            return (T)field.GetValue(null)!;
        }

        if (text.Length > 0 && Enum.TryParse<T>(text.Trim(), true, out var result) && Enum.IsDefined(result))
        {
            return result;
        }

        invalidateableObject?.Invalidate($"Der Wert '{value}' ist für {typeof(T).Name} ungültig");
        return defaultValue;
    }

    /// <summary>
    /// Converts a value read from the CCU ("true"/"false", "1"/"0") into a boolean.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The value returned when the value cannot be converted.</param>
    /// <returns>The boolean value.</returns>
    public static bool GetBoolValue(this string value, bool defaultValue)
    {
        if (bool.TryParse(value?.Trim(), out var result))
        {
            return result;
        }

        return value?.Trim() switch
        {
            "1" => true,
            "0" => false,
            _ => defaultValue
        };
    }

    /// <summary>
    /// Gets the representation of a device type, i.e. the Homematic type name of its <see cref="EnumMemberAttribute"/> (e.g. "HM-LC-Sw1-Pl").
    /// </summary>
    /// <param name="deviceType">The device type.</param>
    /// <returns>The Homematic type name.</returns>
    public static string ToRepresentation(this DeviceTypeEnum deviceType) => HomematicEventToReportExtensions.ToEnumString(deviceType);
}
