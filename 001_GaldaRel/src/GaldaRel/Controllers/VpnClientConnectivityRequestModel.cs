/*
 * Request payload with a user name, email address, user GUID and cloud server, all optional
 * strings.
 */
namespace GaldaRel.Controllers;

public class VpnClientConnectivityRequestModel
{
    public string? Username { get; set; }
    public string? EmailAddress { get; set; }
    public string? UserGuid { get; set; }
    public string? CloudServer { get; set; }
}
