using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway
{
    /// <summary>
    /// Represents the valid scopes result.
    /// </summary>
    public class ValidScopesDto
    {
        /// <summary>
        /// The valid scopes.
        /// </summary>
        public List<string> ValidScopes { get; set; }
    }
}
