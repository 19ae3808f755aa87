/*
 * Holds a client's identity details (user name, email, location and organization), plus a UserGuid
 * kept as a string.
 */
namespace GaldaRel.Models.Controller
{
    public class VpnClientRequestModel
    {
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Organization { get; set; }
        public string OrganisationUnit { get; set; }

        public string UserGuid { get; set; }
    }

    /// <summary>
    /// Adds a CloudServer value to the inherited fields.
    /// </summary>
    public class VpnCreateClientPackageRequestModel : VpnClientRequestModel
    {
        public string CloudServer { get; set; }
    }
}
