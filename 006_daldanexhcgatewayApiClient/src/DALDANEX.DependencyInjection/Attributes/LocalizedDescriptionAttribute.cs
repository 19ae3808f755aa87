using System.Globalization;
using System.Reflection;
using System.Resources;

namespace DALDANEX.DependencyInjection.Attributes;

/// <summary>
/// A description of an enumeration value, looked up in the resource class <typeparamref name="TResource"/>.
/// </summary>
/// <typeparam name="TResource">The strongly typed resource class holding the texts (its static ResourceManager and Culture are used)</typeparam>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizedDescriptionAttribute<TResource> : Attribute
{
    private const BindingFlags StaticMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

    /// <param name="resourceKey">The key of the description in the resources</param>
    public LocalizedDescriptionAttribute(string resourceKey)
    {
        ResourceKey = resourceKey;
    }

    /// <summary>
    /// The key of the description in the resources.
    /// </summary>
    public string ResourceKey { get; }

    /// <summary>
    /// The description in the current UI culture (the key if the resources hold no text for it).
    /// </summary>
    public string Description => Translation(ResourceKey);

    /// <summary>
    /// Looks up a text of the resources in the current UI culture.
    /// </summary>
    /// <param name="key">The key of the text</param>
    /// <returns>The text, or the key if the resources hold no text for it.</returns>
    public string Translation(string key)
    {
        var resourceManager = typeof(TResource).GetProperty("ResourceManager", StaticMember)?.GetValue(null) as ResourceManager;
        var culture = typeof(TResource).GetProperty("Culture", StaticMember)?.GetValue(null) as CultureInfo;

        return resourceManager?.GetString(key, culture) ?? key;
    }
}
