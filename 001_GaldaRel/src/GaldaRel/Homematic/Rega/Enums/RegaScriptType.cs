namespace GaldaRel.Homematic.Rega.Enums;

/// <summary>
/// The Rega scripts the gateway runs on the CCU.
/// </summary>
public enum RegaScriptType
{
    /// <summary>
    /// Tests the access to Rega: writes <c>{"Result":"OK"}</c>.
    /// </summary>
    Test,

    /// <summary>
    /// Writes the devices and channels of the CCU as a device list (the layout of the XML-API's devicelist.cgi).
    /// </summary>
    GetDevices
}
