using System.Globalization;
using System.Xml.Linq;

namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// The version of the XML-API add-on installed on the CCU (answer of version.cgi: <c>&lt;version&gt;1.20&lt;/version&gt;</c>).
/// </summary>
public class XmlApiVersionModel
{
    /// <summary>
    /// The installed version; 0 if the answer holds no version number.
    /// </summary>
    public decimal Version { get; private set; }

    /// <summary>
    /// Reads the version from the answer of version.cgi.
    /// </summary>
    /// <param name="stream">The answer.</param>
    /// <returns>The version.</returns>
    public static XmlApiVersionModel FromStream(Stream stream)
    {
        var versionText = XDocument.Load(stream).Root?.Value.Trim() ?? "";
        decimal.TryParse(versionText, NumberStyles.Number, CultureInfo.InvariantCulture, out var version);

        return new XmlApiVersionModel { Version = version };
    }
}
