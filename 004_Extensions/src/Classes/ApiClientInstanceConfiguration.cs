/*
 * Holds one client instance's settings: the base URL, endpoints keyed by identifier, named
 * authorizations, the authorization assigned to each endpoint, and log settings. It is filled
 * either fluently through the With methods or piece by piece through AddAuthorization and
 * AddEndpoint. It is then queried per endpoint value, whose string form matches the endpoint keys.
 * NeedsAuthentication turns an endpoint's authorization into an HTTP Authorization header value,
 * and the Update methods swap credentials at run time for entries marked Updatable.
 */
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using DALDANEX.ApiClient.Enumerations;

namespace DALDANEX.ApiClient.Classes
{
    public class ApiClientInstanceConfiguration
    {
        public ApiClientInstanceConfiguration(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        private string BaseUrl { get; set; }

        /// <summary>
        /// Builds a new Uri on each read. The Uri constructor throws when BaseUrl is null or is not
        /// an absolute URL, so check HasBaseUrlConfigured first.
        /// </summary>
        public Uri BaseUri => new(BaseUrl);

        private Dictionary<string, ApiClientEndpoint> Endpoints { get; set; }

        /// <summary>
        /// Named authorizations registered through AddAuthorization; AddEndpoint resolves names
        /// against this map.
        /// </summary>
        private Dictionary<string, ApiClientAuthorization> Authorizations { get; set; }

        /// <summary>
        /// The authorization for each endpoint identifier; NeedsAuthentication and the Update
        /// methods read this map.
        /// </summary>
        private Dictionary<string, ApiClientAuthorization> EndpointAuthorizations { get; set; }

        private AuthorizationType DefaultAuthorization { get; set; }

        private LogConfiguration LogConfiguration { get; set; }

        public bool HasBaseUrlConfigured()
        {
            return !string.IsNullOrEmpty(BaseUrl);
        }

        public LogConfiguration GetLogConfiguration()
        {
            return LogConfiguration;
        }

        /// <summary>
        /// Requires that Endpoints and EndpointAuthorizations were set, either through the With
        /// methods or through AddEndpoint. A missing endpoint, a missing authorization entry or an
        /// Invalid authorization each throws InvalidOperationException. Anonymous returns false and
        /// leaves the header null.
        /// </summary>
        public bool NeedsAuthentication<TEnum>(TEnum endpoint, out AuthenticationHeaderValue authentication)
        {
            authentication = null;
            if (!Endpoints.TryGetValue($"{endpoint}", out var endpointConfiguration))
            {
                throw new InvalidOperationException($"The endpoint '{endpoint}' is not configured properly. Cannot find the endpoint");
            }

            var endpointIdentifier = endpointConfiguration.Identifier;
            if (!EndpointAuthorizations.TryGetValue(endpointIdentifier, out var endpointAuthorization))
            {
                throw new InvalidOperationException($"Authorization for endpoint '{endpointIdentifier}' is not configured properly");
            }

            var authorizationType = endpointAuthorization.AuthorizationType;
            switch (authorizationType)
            {
                case AuthorizationType.Invalid:
                    throw new InvalidOperationException($"Authorization for endpoint '{endpointIdentifier}' is not configured properly");
                case AuthorizationType.Anonymous:
                    return false;
                case AuthorizationType.Bearer:
                    authentication = new AuthenticationHeaderValue("Bearer", endpointAuthorization.AccessToken);
                    return true;
                case AuthorizationType.Basic:
                    var username = endpointAuthorization.Username;
                    var password = endpointAuthorization.Password;
                    // The credentials are joined as user:password and Base64-encoded from ASCII
                    // bytes. For example, "a" and "b" give "a:b" and then "YTpi". Characters
                    // outside ASCII become '?' before encoding.
                    var userNameAndPasswords = $"{username}:{password}";
                    var encodedCred = Convert.ToBase64String(Encoding.ASCII.GetBytes(userNameAndPasswords));
                    authentication = new AuthenticationHeaderValue("Basic", encodedCred);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(authorizationType));
            }
        }

        public bool TryGetEndpointUrl<TEnum>(TEnum endpoint, out string endpointUrl)
        {
            // On a miss the out value is an empty string, not null.
            endpointUrl = string.Empty;
            if (!Endpoints.TryGetValue($"{endpoint}", out var endpointConfiguration))
            {
                return false;
            }

            endpointUrl = endpointConfiguration.Url;
            return true;
        }

        public bool HasCustomBaseUrl<TEnum>(TEnum endpoint, out string customBaseUrl)
        {
            customBaseUrl = string.Empty;
            if (!Endpoints.TryGetValue($"{endpoint}", out var endpointConfiguration))
            {
                return false;
            }

            // An empty per-endpoint BaseUrl counts as not set, so the method returns false and the
            // out value stays empty.
            if (string.IsNullOrEmpty(endpointConfiguration.BaseUrl))
            {
                return false;
            }

            customBaseUrl = endpointConfiguration.BaseUrl;
            return true;
        }

        public ApiClientInstanceConfiguration WithDefaultAuthorization(AuthorizationType authorization)
        {
            DefaultAuthorization = authorization;

            return this;
        }

        public ApiClientInstanceConfiguration WithEndpoints(IEnumerable<ApiClientEndpoint> endpoints)
        {
            // Replaces any endpoints added earlier. ToDictionary throws ArgumentException when two
            // endpoints share an identifier.
            Endpoints = endpoints.ToDictionary(d => d.Identifier);

            return this;
        }

        public ApiClientInstanceConfiguration WithLogSettings(LogConfiguration configuration)
        {
            LogConfiguration = configuration;

            return this;
        }

        public ApiClientInstanceConfiguration WithAuthorizations(Dictionary<string, ApiClientAuthorization> authorizations)
        {
            // Stores the passed dictionary itself, keyed by endpoint identifier, in place of any
            // entries AddEndpoint made. Later updates write into this same dictionary.
            EndpointAuthorizations = authorizations;

            return this;
        }

        public void AddEndpoint(string identifier, string url, string authorization)
        {
            Endpoints ??= new Dictionary<string, ApiClientEndpoint>();

            // Dictionary.Add throws on a duplicate identifier.
            Endpoints.Add(identifier, new ApiClientEndpoint
            {
                Identifier = identifier,
                Url = url
            });

            EndpointAuthorizations ??= new Dictionary<string, ApiClientAuthorization>();
            // The name resolves only against authorizations already registered, so
            // AddAuthorization must run first. An empty or unknown name leaves the endpoint with
            // no entry, and NeedsAuthentication then throws for that endpoint.
            if (!string.IsNullOrEmpty(authorization) && TryGetAuthorizationConfiguration(authorization, out var endpointAuthorization))
            {
                EndpointAuthorizations[identifier] = endpointAuthorization;
            }
        }

        public void AddAuthorization(string authorizationName, ApiClientAuthorization authorization)
        {
            Authorizations ??= new Dictionary<string, ApiClientAuthorization>();

            Authorizations.Add(authorizationName, authorization);
        }

        public void UpdateEndpointAuthorizations(AuthorizationType authorizationType, ApiClientAuthorization authorization)
        {
            // Selects entries by the type of their current authorization, not by the type of the
            // new one, and skips any entry not marked Updatable.
            var authorizations = EndpointAuthorizations
                .Where(d => d.Value.Updatable && d.Value.AuthorizationType.Equals(authorizationType));
            foreach (var (name, _) in authorizations)
            {
                // The replacement takes over the replaced entry's Updatable flag, so the entry
                // stays updatable. The same object is stored for every match.
                authorization.Updatable = EndpointAuthorizations[name].Updatable;
                EndpointAuthorizations[name] = authorization;
            }
        }

        public void UpdateEndpointAuthorization(Enum endpoint, AuthorizationType authorizationType, ApiClientAuthorization authorization)
        {
            // Single throws InvalidOperationException unless the endpoint has an entry that is
            // marked Updatable and whose current type equals authorizationType.
            var endpointAuthorization = EndpointAuthorizations.Single(a => a.Key.Equals($"{endpoint}") && a.Value.Updatable && a.Value.AuthorizationType.Equals(authorizationType));
            authorization.Updatable = EndpointAuthorizations[endpointAuthorization.Key].Updatable;
            EndpointAuthorizations[endpointAuthorization.Key] = authorization;
        }

        public bool TryGetAuthorizationConfiguration(string authorizationName, out ApiClientAuthorization authorization)
        {
            authorization = null;
            // Returns false while no authorization has been added, because the dictionary is
            // created only on first add.
            return Authorizations?.TryGetValue(authorizationName, out authorization) ?? false;
        }
    }
}
