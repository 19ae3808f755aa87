/*
 * Turns ExposeDevicesStatus values into display text read from attributes on the enum's fields.
 * GetDescription reads a plain DescriptionAttribute. GetFailureMessage and
 * GetFailureMessagePrefixOnly both go through the private overload, which also hands back the
 * localized attribute so its Translation method can supply the general-error prefix. If a value
 * has no matching attribute, each method falls back to the value's name, or to an empty string for
 * the prefix-only variant.
 */
using System.Reflection;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Resources;

namespace DALDANEX.GaldaRel.ApiClient.Extensions;

public static class EnumExtensions
{
    public static string GetDescription(this ExposeDevicesStatus enumValue)
    {
        // GetField is given the value's name, so a value with no named member yields null here,
        // because ToString then returns digits.
        var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

        if (fieldInfo == null)
        {
            return enumValue.ToString();
        }

        // Only the first DescriptionAttribute is used, if there are several.
        var description = fieldInfo.GetCustomAttributes(false).OfType<System.ComponentModel.DescriptionAttribute>().ToList();

        if (description.Count > 0)
        {
            return description[0].Description;
        }

        return enumValue.ToString();
    }

    /// <summary>
    /// The attribute is returned through the out parameter as well as its description, so callers
    /// can reach Translation without a second reflection lookup.
    /// </summary>
    private static string GetDescription(ExposeDevicesStatus enumValue, out LocalizedDescriptionAttribute<GatewayApiClientResource>? attribute)
    {
        attribute = null;

        var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

        if (fieldInfo == null)
        {
            return enumValue.ToString();
        }

        attribute = fieldInfo.GetCustomAttributes(false).OfType<LocalizedDescriptionAttribute<GatewayApiClientResource>>().FirstOrDefault();

        if (attribute is not null)
        {
            return attribute.Description;
        }

        return enumValue.ToString();
    }
    
    /// <inheritdoc cref="LocalizationExtensions.GetFailureMessage(Enumerations.ExposeDevicesStatus)" />
    public static string GetFailureMessage(this ExposeDevicesStatus enumValue)
    {
        var description = GetDescription(enumValue, out var attribute);
        
        if (attribute is null)
        {
            return enumValue.ToString();
        }

        // With a prefix translation "P" and a description "D", this yields "P: D".
        return $"{attribute.Translation(nameof(GatewayApiClientResource.ExposeDevices__GeneralError))}: {description}";
    }
    
    /// <inheritdoc cref="LocalizationExtensions.GetFailureMessage(Enumerations.ExposeDevicesStatus)" />
    public static string GetFailureMessagePrefixOnly(this ExposeDevicesStatus enumValue)
    {
        GetDescription(enumValue, out var attribute);
        // Without a localized attribute the prefix is an empty string, not the value's name as in
        // GetFailureMessage.
        return attribute?.Translation(nameof(GatewayApiClientResource.ExposeDevices__GeneralError)) ?? "";
    }
}
