using System.ComponentModel.DataAnnotations;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway
{
    /// <summary>
    /// Represents the gateway api request to add XmlApi autorization for gateway if needed.
    /// </summary>
    public class AddXmlApiAuthorizationRequest
    {
        /// <summary>
        /// [Required]
        /// The Url of the ccu which gateway is authorized to init XmlApi connection.
        /// </summary>
        [Required]
        public string AuthorizedCcuUrl { get; set; }
    }
}
