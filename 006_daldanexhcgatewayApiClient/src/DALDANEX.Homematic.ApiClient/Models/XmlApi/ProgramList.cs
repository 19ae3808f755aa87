using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The programs of the CCU (programlist.cgi).
/// </summary>
[XmlRoot("programList")]
public class ProgramList
{
    /// <summary>
    /// All programs.
    /// </summary>
    [XmlElement("program")]
    public List<HomematicProgram> HomematicPrograms { get; set; } = new();
}
