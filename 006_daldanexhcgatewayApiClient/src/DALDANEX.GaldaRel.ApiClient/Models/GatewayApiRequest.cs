using System;
using System.Collections.Generic;

namespace DALDANEX.GaldaRel.ApiClient.Models
{
    /// <summary>
    /// Base class of a GatewayApi request to describe which information are necessary to call the API.
    /// </summary>
    public class GatewayApiRequest<TModel> : GatewayApiRequest
    {
        /// <summary>
        /// Initializes a new instance of <see cref="GatewayApiRequest{TModel}"/>
        /// </summary>
        public GatewayApiRequest()
        {
        }
    }

    /// <summary>
    /// Base class of a GatewayApi request to describe which information are necessary to call the API.
    /// </summary>
    public class GatewayApiRequest
    {

        /// <summary>
        /// Initializes a new instance of <see cref="GatewayApiRequest"/>
        /// </summary>
        protected GatewayApiRequest()
        {
        }

        /// <summary>
        /// The internally used request headers.
        /// </summary>
        private Dictionary<string, string> Header { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The base url to access the gateway api.
        /// </summary>
        private string BaseUrl { get; set; }

        /// <summary>
        /// The access token to secure the communication to the gateway.
        /// </summary>
        private string AccessToken { get; set; }

        /// <summary>
        /// Gets the request headers to pass to the gateway api call.
        /// </summary>
        public Dictionary<string, string> GetHeaders() => Header;

        /// <summary>
        /// Gets the base url to access the gateway api.
        /// </summary>
        public string GetBaseUrl()
        {
            // Checked on read, not in ForGatewayUrl, so a missing or empty url surfaces only when
            // a caller asks for it, after the request was built.
            if (string.IsNullOrEmpty(BaseUrl))
            {
                throw new InvalidOperationException("Base url is not set");
            }

            return BaseUrl;
        }

        /// <summary>
        /// Gets the access token to secure the communication to the gateway.
        /// </summary>
        public string GetAccessToken() => AccessToken;

        /// <summary>
        /// Creates a new <see cref="GatewayApiRequest"/> to access the gateway api.
        /// </summary>
        /// <returns><see cref="GatewayApiRequest"/>.</returns>
        public static GatewayApiRequest Create() => new GatewayApiRequest();

        /// <summary>
        /// Sets the optional gateway user context header.
        /// </summary>
        /// <param name="username">The given username of the user.</param>
        /// <returns>The gateway request.</returns>
        public GatewayApiRequest WithUserContext(string username)
        {
            // Add, not the indexer: a second call throws ArgumentException, and since keys ignore
            // case, any existing "gw-user" key also counts as a duplicate. A null username is
            // stored as is.
            Header.Add("GW-USER", username);
            // Returns the same instance so the setters can be chained; no copy is made.
            return this;
        }

        /// <summary>
        /// Sets the base url of the gateway.
        /// </summary>
        /// <param name="baseUrl">The base url to gateway.</param>
        /// <returns>The gateway request.</returns>
        public GatewayApiRequest ForGatewayUrl(string baseUrl)
        {
            // Each call replaces the previous url; null or empty is accepted here and rejected by
            // GetBaseUrl.
            BaseUrl = baseUrl;
            return this;
        }

        /// <summary>
        /// Sets the access token to call the gateway api.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <returns>The gateway request.</returns>
        public GatewayApiRequest WithAccessToken(string accessToken)
        {
            // Not checked; GetAccessToken returns null until this is called, and each call
            // replaces the previous token.
            AccessToken = accessToken;
            return this;
        }
    }
}
