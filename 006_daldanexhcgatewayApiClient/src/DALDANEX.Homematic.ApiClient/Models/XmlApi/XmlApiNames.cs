using System.Net;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// Helpers for the names the XML-API sends.
/// </summary>
internal static class XmlApiNames
{
    /// <summary>
    /// Resolves HTML entities that are left in a name after the XML was read and removes surrounding blanks.
    /// </summary>
    /// <param name="name">The name as sent.</param>
    /// <returns>The proper name.</returns>
    internal static string ProperName(string name)
        => name == null ? null : WebUtility.HtmlDecode(name).Trim();
}
