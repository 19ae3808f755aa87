using GaldaRel.Enums;
using Microsoft.Extensions.Configuration;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains some extensions for the not IOptions based fluent configuration 
/// </summary>
public static class ConfigurationExtensions
{
    /// <summary>
    /// Gets the configuration section.
    /// </summary>
    /// <param name="section">The section.</param>
    /// <param name="configSectionName">Name of the configuration section.</param>
    /// <returns>A <see cref="IConfigurationSection"/> class instance, that represents a config file section</returns>
    public static IConfigurationSection GetSection(this IConfigurationSection section, ConfigSectionNamesEnum configSectionName)
    {
        // The enum member name is used as the section key, so renaming a ConfigSectionNamesEnum
        // member changes which section is read.
        return section.GetSection(configSectionName.ToString());
    }
}
