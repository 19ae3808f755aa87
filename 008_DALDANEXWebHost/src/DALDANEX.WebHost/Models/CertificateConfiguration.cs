namespace DALDANEX.WebHost.Models;

/// <summary>
/// Certificate configuration section: a self signed certificate or a certificate file in the 'Certificates' directory
/// </summary>
public class CertificateConfiguration
{
    public bool UseSelfSigned { get; set; }

    public string CommonName { get; set; } = "";

    public string Filename { get; set; } = "";

    public string? Password { get; set; }
}
