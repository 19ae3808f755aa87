/*
 * Supplies the text of the Rega scripts the gateway posts to the CCU, wrapped as HTTP content
 * ready to send. The test script only writes {"Result":"OK"}. The device script walks every used
 * device id, skips devices whose configuration is not ready, and writes each remaining device and
 * its channels as XML attributes. In that XML a channel direction of 1 becomes SENDER, 2 becomes
 * RECEIVER and anything else UNKNOWN, and operate is true only when users other than the admin
 * have full access. The class keeps no state and is marked for registration as the singleton
 * behind IRegaScripts.
 */
using System.Text;
using DALDANEX.DependencyInjection.Attributes;
using GaldaRel.Homematic.Rega.Enums;
using GaldaRel.Homematic.Rega.Interfaces;

namespace GaldaRel.Homematic.Rega;

/// <summary>
/// The Rega scripts the gateway runs on the CCU. Each script starts with its marker comment (<c>!HConnect:&lt;script&gt;</c>).
/// </summary>
[AutoRegisterSingleton(typeof(IRegaScripts))]
public class RegaScripts : IRegaScripts
{
    /// <summary>
    /// Tests the access to Rega.
    /// </summary>
    private const string TestScript = """
        !HConnect:Test
        ! Verbindungstest des Gateways: die Antwort beginnt mit {"Result":"OK"}
        Write('{"Result":"OK"}');
        """;

    /// <summary>
    /// Writes all configured devices with their channels in the layout of the XML-API's devicelist.cgi.
    /// </summary>
    private const string GetDevicesScript = """
        !HConnect:GetDevices
        ! Geräteliste des Gateways: alle fertig konfigurierten Geräte mit ihren Kanälen (Aufbau wie devicelist.cgi der XML-API)
        string sDevId;
        string sChnId;
        string sDirection;
        object oDevice;
        object oInterface;
        object oChannel;
        boolean bOperate;
        Write("<deviceList>");
        foreach (sDevId, root.Devices().EnumUsedIDs())
        {
          oDevice = dom.GetObject(sDevId);
          if (oDevice.ReadyConfig())
          {
            oInterface = dom.GetObject(oDevice.Interface());
            Write("<device name='"); WriteXML(oDevice.Name()); Write("' address='" # oDevice.Address() # "' ise_id='" # sDevId);
            Write("' interface='" # oInterface.Name() # "' device_type='" # oDevice.HssType() # "' ready_config='" # oDevice.ReadyConfig() # "'>");
            foreach (sChnId, oDevice.Channels().EnumUsedIDs())
            {
              oChannel = dom.GetObject(sChnId);
              sDirection = "UNKNOWN";
              if (oChannel.ChnDirection() == 1) { sDirection = "SENDER"; }
              if (oChannel.ChnDirection() == 2) { sDirection = "RECEIVER"; }
              bOperate = (oChannel.UserAccessRights(iulOtherThanAdmin) == iarFullAccess);
              Write("<channel name='"); WriteXML(oChannel.Name()); Write("' type='" # oChannel.ChannelType() # "' address='" # oChannel.Address());
              Write("' ise_id='" # sChnId # "' direction='" # sDirection # "' parent_device='" # sDevId # "' index='" # oChannel.ChnNumber());
              Write("' group_partner='" # oChannel.ChnGroupPartnerId() # "' aes_available='" # oChannel.ChnAESAvailable());
              Write("' transmission_mode='" # oChannel.ChnTransmissionMode() # "' visible='" # oChannel.Visible());
              Write("' ready_config='" # oChannel.ReadyConfig() # "' operate='" # bOperate # "'/>");
            }
            Write("</device>");
          }
        }
        Write("</deviceList>");
        """;

    /// <inheritdoc />
    public HttpContent GetRegaScriptContent(RegaScriptType scriptType)
    {
        // Each known enum member maps to exactly one script constant; any other value, such as an
        // out-of-range int cast to the enum, throws ArgumentOutOfRangeException instead of
        // producing a request body.
        var script = scriptType switch
        {
            RegaScriptType.Test => TestScript,
            RegaScriptType.GetDevices => GetDevicesScript,
            _ => throw new ArgumentOutOfRangeException(nameof(scriptType), scriptType, "Unknown Rega script")
        };

        // Latin-1 encoding matches the ISO-8859-1 the interface says Rega reads, so non-ASCII
        // characters such as the ä in the script comments are sent as single bytes rather than
        // UTF-8 sequences.
        return new StringContent(script, Encoding.Latin1, "text/plain");
    }
}
