/*
 * Strips characters that Alexa names and appliance ids may not contain; null or empty input is
 * returned unchanged.
 */
using System.Text.RegularExpressions;

namespace GaldaRel.Controllers;

public static partial class AlexaStringExtensions
{
    /// <summary>
    /// Keeps ASCII letters, digits, German umlauts, ß and spaces; for example "Licht (Küche)!"
    /// becomes "Licht Küche".
    /// </summary>
    [GeneratedRegex("[^a-zA-Z0-9äöüßÄÜÖ ]")]
    private static partial Regex FriendlyNameRegex();
    public static string? CleanFriendlyName(this string friendlyName)
    {
        if (string.IsNullOrEmpty(friendlyName))
        {
            return friendlyName;
        }

        var regex = FriendlyNameRegex();
        return regex.Replace(friendlyName, "");
    }

    public static string? CleanApplianceId(this string applianceId)
    {
        if (string.IsNullOrEmpty(applianceId))
        {
            return applianceId;
        }

        var regex = new Regex(@"[^a-zA-Z0-9_=;:?@&-]");  //appliance ID needs to match following pattern: [a-zA-Z0-9_=-;:?@&]+
        return regex.Replace(applianceId, "");
    }
}
