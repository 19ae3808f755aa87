using Microsoft.Extensions.Configuration;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Token validation settings read from the token configuration section
/// </summary>
public static class TokenSecurity
{
    public static string Issuer { get; private set; } = "";

    public static string Audience { get; private set; } = "";

    public static string Secret { get; private set; } = "";

    /// <summary>
    /// Reads Issuer, Audience and Secret from the token configuration section
    /// </summary>
    /// <param name="configuration">The application configuration</param>
    /// <param name="tokenConfigurationSectionName">The name of the token configuration section</param>
    /// <exception cref="InvalidOperationException"></exception>
    public static void Initialize(IConfiguration configuration, string tokenConfigurationSectionName)
    {
        var section = configuration.GetSection(tokenConfigurationSectionName);

        if (!section.Exists())
        {
            throw new InvalidOperationException(
                $"Token configuration section '{tokenConfigurationSectionName}' could not be found");
        }

        Issuer = section["Issuer"] ?? "";
        Audience = section["Audience"] ?? "";
        Secret = section["Secret"] ?? "";
    }
}
