using DALDANEX.Homematic.ApiClient.Enumerations;
using System;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway
{
    /// <summary>
    /// Represents the add XmlApi authorization result.
    /// </summary>
    [Serializable]
    public class AddXmlApiAuthorizationRequestResult
    {
        /// <summary>
        /// The result status of the add XmlApi authorization request.
        /// </summary>
        public XmlApiResultStatus Status { get; set; }

        /// <summary>
        /// The XmlApi authorization encoded as base64.
        /// </summary>
        public string XmlApiAuthorization { get; set; }
    }
}
