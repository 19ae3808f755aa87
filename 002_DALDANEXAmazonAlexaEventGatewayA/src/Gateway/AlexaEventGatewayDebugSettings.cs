/*
 * Process-wide mutable debug switches that the event gateway reads when choosing the log level for
 * sent events. DebugAlexaEvents works on its own, while the user and channel checks also need
 * Enabled and a non-empty configured value. A username must match in full, ignoring case. A
 * channel matches by case-insensitive prefix, so a configured channel "abc" matches "ABC-7".
 */
namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Gateway;

public static class AlexaEventGatewayDebugSettings
{
    public static bool DebugAlexaEvents { get; set; }

    public static string DebugUsername { get; set; }

    public static bool Enabled { get; set; }

    public static string DebugDeviceChannel { get; set; }

    public static bool EnabledForUser(string username) => Enabled && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(DebugUsername) && username.Equals(DebugUsername, StringComparison.OrdinalIgnoreCase);

    public static bool EnabledFor(string channel) => Enabled && !string.IsNullOrEmpty(channel) && !string.IsNullOrEmpty(DebugDeviceChannel) && channel.StartsWith(DebugDeviceChannel, StringComparison.OrdinalIgnoreCase);
}
