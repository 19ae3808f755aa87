using GaldaRel.Homematic.Rega.Enums;

namespace GaldaRel.Homematic.Rega.Interfaces;

/// <summary>
/// Supplies the Rega scripts sent to the CCU.
/// </summary>
public interface IRegaScripts
{
    /// <summary>
    /// Gets a Rega script as the body of a <c>POST /tclrega.exe</c> request.
    /// </summary>
    /// <param name="scriptType">The script.</param>
    /// <returns>The script text (ISO-8859-1, as Rega reads it).</returns>
    HttpContent GetRegaScriptContent(RegaScriptType scriptType);
}
