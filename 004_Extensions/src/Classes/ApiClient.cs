/*
 * Holds an API client's instance configuration plus optional defaults for endpoints, endpoint
 * authorization and logging; each Has flag reports whether its default was supplied.
 */
using System.Collections.Generic;
using System.Linq;
using DALDANEX.ApiClient.Enumerations;

namespace DALDANEX.ApiClient.Classes
{
    public abstract class ApiClient
    {
        public ApiClientInstanceConfiguration InstanceConfiguration { get; set; }
        internal IEnumerable<ApiClientEndpoint> ProvidedDefaultEndpoints { get; set; }
        internal AuthorizationType? ProvidedDefaultEndpointAuthorization { get; set; }
        internal LogConfiguration ProvidedDefaultLogConfiguration { get; set; }
        /// <summary>
        /// An empty endpoint sequence counts as not provided, just like null.
        /// </summary>
        internal bool HasDefaultEndpoints => ProvidedDefaultEndpoints != null && ProvidedDefaultEndpoints.Any();
        internal bool HasDefaultEndpointAuthorization => ProvidedDefaultEndpointAuthorization.HasValue;
        internal bool HasDefaultLogConfiguration => ProvidedDefaultLogConfiguration != null;
    }
}
