using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DALDANEX.ApiClient.Enumerations;
using DALDANEX.ApiClient.Exceptions;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.ApiClient.Models;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DALDANEX.ApiClient.Classes;

/// <summary>
/// Implementation of <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/>
/// </summary>
/// <typeparam name="TResponse">The expected response type</typeparam>
/// <typeparam name="TEndpointEnum">The enumeration of the requested api client</typeparam>
internal class RequestAccessor<TResponse, TEndpointEnum> : RequestAccessor,
                                                           IRequestAccessor<TResponse, TEndpointEnum>,
                                                           IFormDataRequestAccessor<TResponse, TEndpointEnum>,
                                                           IObjectDataRequestAccessor<TResponse, TEndpointEnum>,
                                                           IXmlDataRequestAccessor<TResponse, TEndpointEnum>
    where TEndpointEnum : Enum
{
    #region Private properties

    /// <summary>
    /// Flag indicator to log details of successfull requests
    /// <para>Default: <see cref="RequestLogLevel"/>.<see cref="RequestLogLevel.Minimal"/></para>
    /// </summary>
    private RequestLogLevel SuccessRequestLogDetails { get; set; } = RequestLogLevel.Minimal;

    /// <summary>
    /// Flag indicator to include details of failed requests
    /// <para>Default: <see cref="RequestLogLevel"/>.<see cref="RequestLogLevel.Full"/></para>
    /// </summary>
    private RequestLogLevel FailedRequestLogDetails { get; set; } = RequestLogLevel.Full;

    /// <summary>
    /// The log level of the log message describing the successfull request
    /// <para>Default: <see cref="LogLevel"/>.<see cref="LogLevel.Debug"/></para>
    /// </summary>
    private LogLevel SuccessRequestLogLevel { get; set; } = LogLevel.Debug;

    /// <summary>
    /// The log level of the log message describing the failed request
    /// <para>Default: <see cref="LogLevel"/>.<see cref="LogLevel.Error"/></para>
    /// </summary>
    private LogLevel FailedRequestLogLevel { get; set; } = LogLevel.Error;

    /// <summary>
    /// The <see cref="IServiceProvider"/> available to access services
    /// </summary>
    private IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// The <see cref="IConfiguration"/> instance available
    /// </summary>
    private IConfiguration Configuration => ConfigurationInitializer.Value;

    /// <summary>
    /// Configuration mapping of http status codes to results
    /// </summary>
    private Dictionary<int, TResponse> StatusCodeResponses { get; set; } = new();

    /// <summary>
    /// Configuration mapping of <see cref="Type"/> of exceptions to results
    /// </summary>
    /// <remarks>For internal use</remarks>
    private Dictionary<Type, TResponse> ExceptionResponses { get; set; } = new();

    /// <summary>
    /// List of given query parameters
    /// </summary>
    private IDictionary<string, string?>? _queryParameter;

    /// <summary>
    /// Gets the <see cref="_queryParameter"/>
    /// </summary>
    private IDictionary<string, string?> QueryParameter
    {
        get
        {
            // Created on first use. Keys are case-sensitive, and repeating a name makes Add throw.
            return _queryParameter ??= new Dictionary<string, string?>();
        }
    }

    /// <summary>
    /// List of given url parameters
    /// </summary>
    private IDictionary<string, string?>? _urlParameter;

    /// <summary>
    /// Gets the <see cref="_urlParameter"/>
    /// </summary>
    private IDictionary<string, string?> UrlParameter
    {
        get
        {
            return _urlParameter ??= new Dictionary<string, string?>();

        }
    }

    /// <summary>
    /// List of given Http headers
    /// </summary>
    private IDictionary<string, string>? _requestHeader;

    /// <summary>
    /// Gets the <see cref="_requestHeader"/>
    /// </summary>
    private IDictionary<string, string> RequestHeader
    {
        get
        {
            // Header names ignore case, so adding "accept" after "Accept" throws.
            return _requestHeader ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Fixed Bearer Authorization
    /// </summary>
    private string? FixedBearerAuthorization { get; set; }

    /// <summary>
    /// Fixed Basic Authorization
    /// </summary>
    private string? FixedBasicAuthorization { get; set; }

    /// <summary>
    /// Indicator to activate tracing
    /// </summary>
    private bool TraceEnabled { get; set; }

    /// <summary>
    /// The tracing identifier
    /// </summary>
    private string? TraceIdentifier { get; set; }

    /// <summary>
    /// The fixed base url to use instead of the provided one
    /// </summary>
    private string? FixedBaseUrl { get; set; }

    /// <summary>
    /// The request timeout in milliseconds
    /// </summary>
    private double? FixedRequestTimeoutMilliseconds { get; set; }

    /// <summary>
    /// The <see cref="IConfigurationSection"/> for api clients
    /// </summary>
    private IConfigurationSection? ApiClientConfigurationSection { get; set; }

    /// <summary>
    /// The <see cref="IHttpClientFactory"/> instance to use
    /// </summary>
    private IHttpClientFactory HttpClientFactory => HttpClientFactoryInitializer.Value;

    /// <summary>
    /// The <see cref="HttpClientNameRepository"/> reference to use
    /// </summary>
    /// <remarks>For unit testability</remarks>
    private HttpClientNameRepository HttpClientNameRepository => HttpClientNameRepositoryInitializer.Value;

    /// <summary>
    /// The <see cref="ILogger"/> instance to write logs to
    /// </summary>
    private ILogger Logger => LoggerInitializer.Value;

    /// <summary>
    /// The log prefix with correlation identifier if given
    /// </summary>
    private string LogPrefix
    {
        get
        {
            if (!string.IsNullOrEmpty(CorrelationId))
            {
                // For example, CorrelationId "abc" gives the prefix "[abc]: ".
                return $"[{CorrelationId}]: ";
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// The fixed correlation identifier if <see cref="WithCorrelation"/> is used
    /// </summary>
    private string? CorrelationId { get; set; }

    /// <summary>
    /// The form data dictionary
    /// </summary>
    private Dictionary<string, string>? FormData { get; set; }

    /// <summary>
    /// The xml data string
    /// </summary>
    private string? XmlData { get; set; }

    /// <summary>
    /// Indicator if this request needs SkipServerCertificateValidation to be enabled
    /// </summary>
    private bool IsTrustedClient { get; set; }

    /// <summary>
    /// The object for post data as JSON
    /// </summary>
    private object? ObjectData { get; set; }

    /// <summary>
    /// The json data string
    /// </summary>
    private string? JsonData { get; set; }

    /// <summary>
    /// Indicator if <see cref="FormData"/> is beeing used in the request
    /// </summary>
    private bool HasFormData { get; set; }

    /// <summary>
    /// Indicator if <see cref="XmlData"/> is beeing used in the request
    /// </summary>
    private bool HasXmlData { get; set; }

    /// <summary>
    /// The encoding string for <see cref="XmlData"/>
    /// </summary>
    private string? XmlDataEncoding { get; set; }

    /// <summary>
    /// Indicator if <see cref="ObjectData"/> is beeing used in the request
    /// </summary>
    private bool HasObjectData { get; set; }

    /// <summary>
    /// The response from the request
    /// </summary>
    /// <remarks>Set by <see cref="ExecuteRequest"/></remarks>
    private HttpResponseMessage? Response { get; set; }

    /// <summary>
    /// The http request identifier
    /// </summary>
    private Guid TraceId { get; } = Guid.NewGuid();

    /// <summary>
    /// The name of this api client type
    /// </summary>
    private string ClientName { get; set; } = "CLIENT_NAME_NOT_SET";

    /// <summary>
    /// The instance configuration section to use
    /// </summary>
    private string UseInstance { get; set; } = "Default";

    /// <summary>
    /// The http method which should be used for the request
    /// </summary>
    /// <remarks>Set in <see cref="HandleRequestMethodAsync"/></remarks>
    private string? RequestMethod { get; set; }

    /// <summary>
    /// The endpoint path
    /// </summary>
    /// <remarks>Set by <see cref="PrepareRequest"/></remarks>
    private string? EndpointUrl { get; set; }

    /// <summary>
    /// The <see cref="System.Net.Http.HttpClient"/> used for the request
    /// </summary>
    private HttpClient? HttpClient { get; set; }

    /// <summary>
    /// The <see cref="ApiClient"/> instance to use
    /// </summary>
    private ApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// The content of the response
    /// </summary>
    private string? ResponseContent { get; set; }

    /// <summary>
    /// The status code of the response
    /// </summary>
    private HttpStatusCode ResponseStatusCode { get; set; }

    /// <summary>
    /// Flag to indicate if the log configuration of the instance has been processed
    /// </summary>
    private bool LoggingConfigured { get; set; }

    /// <summary>
    /// The <see cref="Lazy{T}"/> initializer for <see cref="Logger"/>
    /// </summary>
    private Lazy<ILogger> LoggerInitializer { get; }

    /// <summary>
    /// The <see cref="Lazy{T}"/> initializer for <see cref="Configuration"/>
    /// </summary>
    private Lazy<IConfiguration> ConfigurationInitializer { get; }

    /// <summary>
    /// The <see cref="Lazy{T}"/> initializer for <see cref="HttpClientFactory"/>
    /// </summary>
    private Lazy<IHttpClientFactory> HttpClientFactoryInitializer { get; }

    /// <summary>
    /// The <see cref="Lazy{T}"/> initializer for <see cref="HttpClientNameRepository"/>
    /// </summary>
    private Lazy<HttpClientNameRepository> HttpClientNameRepositoryInitializer { get; }

    #endregion Private properties

    #region Public constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="serviceProvider">The service provider</param>
    /// <exception cref="ArgumentNullException"></exception>
    public RequestAccessor(IServiceProvider serviceProvider)
    {
        // Services are resolved lazily. The logger category is ClientName as it stands at the
        // first use of Logger, so ForClient must run before anything logs; otherwise the category
        // is "CLIENT_NAME_NOT_SET".
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

        ConfigurationInitializer = new Lazy<IConfiguration>(() =>
        {
            return ServiceProvider.GetRequiredService<IConfiguration>();
        });
        HttpClientFactoryInitializer = new Lazy<IHttpClientFactory>(() =>
        {
            return ServiceProvider.GetRequiredService<IHttpClientFactory>();
        });
        LoggerInitializer = new Lazy<ILogger>(() =>
        {
            var loggerFactory = ServiceProvider.GetRequiredService<ILoggerFactory>();

            return loggerFactory.CreateLogger(ClientName);
        });
        HttpClientNameRepositoryInitializer = new Lazy<HttpClientNameRepository>(() =>
        {
            return ServiceProvider.GetRequiredService<HttpClientNameRepository>();
        });
    }

    #endregion Public constructors

    #region Private methods

    /// <summary>
    /// Sets up the instance configuration of the provided <see cref="ApiClient.InstanceConfiguration"/>
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    private IConfigurationSection EnsureApiClientConfiguration()
    {
        // The "ApiClients" section is read once per accessor and then reused.
        if (ApiClientConfigurationSection != null)
        {
            return ApiClientConfigurationSection;
        }

        var superMessage = $"Unable to instanciate api client of type '{"I" + GetType().Name}'";

        ApiClientConfigurationSection = Configuration.GetSection("ApiClients");
        if (ApiClientConfigurationSection == null)
        {
            throw new InvalidOperationException($"{superMessage}. Configuration section 'ApiClients' is not available at application configuration");
        }

        return ApiClientConfigurationSection;
    }

    /// <summary>
    /// Ensures that all relevant properties are loaded from <see cref="InstanceConfiguration"/>
    /// </summary>
    private void EnsureLoggingConfiguration()
    {
        // Copied once per accessor. This needs ApiClient.InstanceConfiguration, so it must run
        // after EnsureInstanceConfiguration.
        if (LoggingConfigured)
        {
            return;
        }

        var logConfiguration = ApiClient.InstanceConfiguration.GetLogConfiguration();
        SuccessRequestLogDetails = logConfiguration.SuccessRequestLogDetails;
        SuccessRequestLogLevel = logConfiguration.SuccessRequestLogLevel;
        FailedRequestLogDetails = logConfiguration.FailedRequestLogDetails;
        FailedRequestLogLevel = logConfiguration.FailedRequestLogLevel;

        LoggingConfigured = true;
    }

    /// <summary>
    /// Ensures that all relevant properties are loaded from <see cref="InstanceConfiguration"/>
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    private void EnsureInstanceConfiguration()
    {
        // The built configuration is stored on the ApiClient, so every later accessor of that
        // client reuses it. OfInstance clears it to force a rebuild.
        if (ApiClient == null)
        {
            throw new InvalidOperationException("RequestAccessor not configure. ApiClient not set. Did you forgot to call RequestAccessor<T>.ForApiClient(this)?");
        }

        if (ApiClient.InstanceConfiguration != null)
        {
            return;
        }

        try
        {
            // Precedence for logging: code-provided defaults first, then
            // ApiClients:LogConfiguration, then a new LogConfiguration. The client's own
            // LogConfiguration fills only its unset properties from that result.
            var logConfigurationProvided = ApiClient.HasDefaultLogConfiguration ? ApiClient.ProvidedDefaultLogConfiguration : null;
            var apiClientConfiguration = EnsureApiClientConfiguration();
            var logSection = apiClientConfiguration.GetSection("LogConfiguration");
            if (!logSection.Exists() && logConfigurationProvided == null)
            {
                Logger.LogWarning("Api client configuration section 'LogConfiguration' not found. Applying default");
            }

            var logConfiguration = logConfigurationProvided ?? (logSection.Exists() ? logSection.Get<LogConfiguration>() : new LogConfiguration());
            logConfiguration.ApplyDefaultsToNotConfiguredProperties();

            var configurationSection = apiClientConfiguration.GetSection(ClientName);
            if (!configurationSection.Exists() && !ApiClient.HasDefaultEndpoints)
            {
                Logger.LogError("Api client configuration section for '{ClientName}' not found. Requests of this api client will fail with errors", ClientName);
                Thread.Sleep(3000);
            }

            var logConfigurationSpecific = configurationSection.GetSection("LogConfiguration").Get<LogConfiguration>();
            if (logConfigurationSpecific == null)
            {
                logConfigurationSpecific = logConfiguration;
            }
            else
            {
                logConfigurationSpecific.ApplyDefaultsToNotConfiguredProperties(logConfiguration);
            }

            var endpointsSection = configurationSection.GetSection("Endpoints");
            if (!endpointsSection.Exists() && !ApiClient.HasDefaultEndpoints)
            {
                Logger.LogError("Api client configuration for '{ClientName}' is missing 'Endpoints' section. Requests of this api client will fail with errors", ClientName);
                Thread.Sleep(3000);
            }

            var endpointUrlsSection = configurationSection.GetSection("EndpointUrls");
            var endpointAuthorizationsSection = configurationSection.GetSection("EndpointAuthorizations");

            // A code-provided default authorization type wins over
            // EndpointAuthorizations:DefaultAuthorization.
            var authorizationTypeDefault = ApiClient.HasDefaultEndpointAuthorization
                                               ? ApiClient.ProvidedDefaultEndpointAuthorization!.Value
                                               : endpointAuthorizationsSection.GetValue<AuthorizationType>("DefaultAuthorization");

            // Endpoints, EndpointUrls and EndpointAuthorizations are read from the client section,
            // before this switch, so all instances share them. BaseUrl and Authorization come from
            // the instance subsection.
            if (!UseInstance.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                configurationSection = configurationSection.GetSection(UseInstance);
            }

            var baseUrlConfigured = configurationSection.GetValue<string?>("BaseUrl");

            if (string.IsNullOrEmpty(baseUrlConfigured) && !ApiClient.HasDefaultEndpoints)
            {
                Logger.LogWarning("Api client configuration for '{ClientName}' has no base url defined. Requests of this api client will fail with errors", ClientName);
                Thread.Sleep(3000);
            }

            var authorizationsConfigurationSection = configurationSection.GetSection("Authorization").GetChildren();
            // Every other child maps an endpoint name to an authorization name. The two reserved
            // keys are skipped regardless of case.
            var endpointAuthorizations = endpointAuthorizationsSection
                                        .GetChildren()
                                        .Where(c => !c.Key.Equals("DefaultAuthorization", StringComparison.OrdinalIgnoreCase) &&
                                                    !c.Key.Equals("UseDefaultAuthorizationForNotRegisteredEndpoints", StringComparison.OrdinalIgnoreCase))
                                        .Select(c => new { c.Key, c.Value })
                                        .ToDictionary(d => d.Key, d => d.Value);

            var useDefaultAuthorizationForNotRegisteredEndpointText = endpointAuthorizationsSection.GetChildren()
                                                                         .Where(c => c.Key.Equals("UseDefaultAuthorizationForNotRegisteredEndpoints", StringComparison.OrdinalIgnoreCase))
                                                                         .Select(c => c.Value)
                                                                         .FirstOrDefault();
            // Only a value that parses as true (for example "true" or "True") enables the flag.
            // Missing or unparsable values leave it off.
            var useDefaultAuthorizationForNotRegisteredEndpoint = !string.IsNullOrEmpty(useDefaultAuthorizationForNotRegisteredEndpointText) &&
                                                                  bool.TryParse(useDefaultAuthorizationForNotRegisteredEndpointText, out var fixWithDefault) && fixWithDefault;

            var customBaseUrls = endpointUrlsSection.GetChildren().Select(c => new
                                                           {
                                                               c.Key,
                                                               c.Value
                                                           })
                                                    .ToDictionary(d => d.Key, d => d.Value);

            // Configured endpoints come first, then code-provided defaults are appended. The same
            // identifier in both makes WithEndpoints throw, which aborts initialization.
            var endpointConfigsTmp = endpointsSection.GetChildren().Select(c => new ApiClientEndpoint
                                                     {
                                                         Identifier = c.Key,
                                                         Url = c.Value,
                                                         BaseUrl = customBaseUrls.TryGetValue(c.Key, out var customBaseUrl) ? customBaseUrl : null,
                                                     })
                                                     .ToList();
            if (ApiClient.HasDefaultEndpoints)
            {
                endpointConfigsTmp.AddRange(ApiClient.ProvidedDefaultEndpoints!);
            }

            var endpointNamesRequired = Enum.GetNames(typeof(TEndpointEnum));
            var endpointsConfigured = endpointConfigsTmp.Select(c => c.Identifier);
            // Enum names without an endpoint are only logged, not fatal. Requests to them fail
            // later in PrepareRequest.
            var endpointsMissing = endpointNamesRequired.Except(endpointsConfigured, StringComparer.OrdinalIgnoreCase).ToList();
            if (endpointsMissing.Any())
            {
                foreach (var endpoint in endpointsMissing)
                {
                    Logger.LogError("Api client configuration for '{ClientName}' is missing configuration for endpoint '{Endpoint}'. Requests of this api client for this endpoint will fail with errors", ClientName, endpoint);
                }

                Thread.Sleep(3000);
            }

            // baseUrlConfigured may be null here. HasBaseUrlConfigured handles that, and a
            // per-endpoint or fixed base URL can still serve the request.
            var apiClientInstanceConfiguration = new ApiClientInstanceConfiguration(baseUrlConfigured!)
                                                 .WithDefaultAuthorization(authorizationTypeDefault)
                                                 .WithEndpoints(endpointConfigsTmp)
                                                 .WithLogSettings(logConfigurationSpecific);

            // The key "Bearer" holds the token itself, and "Basic" binds to
            // ApiClientAuthorization; both are marked updatable. Any other name needs AuthType
            // plus an Authorization child and is not updatable. Invalid or unknown types abort
            // initialization.
            foreach (var authorizationConfiguration in authorizationsConfigurationSection)
            {
                var authorizationNameConfigured = authorizationConfiguration.Key;
                ApiClientAuthorization authorization;

                if (authorizationNameConfigured.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    authorization = new ApiClientAuthorization
                    {
                        AccessToken = authorizationConfiguration.Value,
                        Updatable = true
                    };
                }
                else if (authorizationNameConfigured.Equals("Basic", StringComparison.OrdinalIgnoreCase))
                {
                    authorization = authorizationConfiguration.Get<ApiClientAuthorization>()!;
                    authorization.Updatable = true;
                }
                else
                {
                    var authConfigType = authorizationConfiguration.GetValue<AuthorizationType>("AuthType");
                    switch (authConfigType)
                    {
                        case AuthorizationType.Bearer:
                            authorization = new ApiClientAuthorization
                            {
                                AccessToken = authorizationConfiguration.GetValue<string>("Authorization")!
                            };
                            break;

                        case AuthorizationType.Basic:
                            authorization = authorizationConfiguration.GetSection("Authorization").Get<ApiClientAuthorization>()!;
                            break;

                        case AuthorizationType.Anonymous:
                            authorization = new ApiClientAuthorization
                            {
                                Username = "Anonymous"
                            };
                            break;

                        case AuthorizationType.Invalid:
                        default: throw new InvalidOperationException($"The authorization type '{authConfigType}' is not supported");
                    }
                }

                // Each authorization name may be registered only once.
                if (apiClientInstanceConfiguration.TryGetAuthorizationConfiguration(authorizationNameConfigured, out _))
                {
                    throw new InvalidOperationException($"Authorization '{authorizationNameConfigured}' can only be configured once. Invalid configuration");
                }

                apiClientInstanceConfiguration.AddAuthorization(authorizationNameConfigured, authorization);
            }

            // Resolution per endpoint. With no entry and the flag off, the endpoint is Anonymous,
            // as it is for an entry of exactly "Anonymous" (case-sensitive). With an empty entry,
            // or no entry and the flag on, it uses the authorization named after the default type;
            // for example DefaultAuthorization Bearer uses the one named "Bearer". Any other entry
            // must name a registered authorization.
            var endpointAuthorizationConfiguration = new Dictionary<string, ApiClientAuthorization>();
            foreach (var endpointConfig in endpointConfigsTmp)
            {
                var fixAuth = endpointAuthorizations.TryGetValue(endpointConfig.Identifier, out var specificAuthorizationConfigured) |
                              useDefaultAuthorizationForNotRegisteredEndpoint;

                var apiClientAuthorization = new ApiClientAuthorization();
                if (!fixAuth || (!string.IsNullOrEmpty(specificAuthorizationConfigured) && specificAuthorizationConfigured.Equals("Anonymous")))
                {
                    apiClientAuthorization.Username = "Anonymous";
                }
                else if (string.IsNullOrEmpty(specificAuthorizationConfigured))
                {
                    if (!apiClientInstanceConfiguration.TryGetAuthorizationConfiguration($"{authorizationTypeDefault}", out apiClientAuthorization))
                    {
                        if (!useDefaultAuthorizationForNotRegisteredEndpoint)
                        {
                            throw new InvalidOperationException($"The authorization '{specificAuthorizationConfigured}' is not configured");
                        }
                    }
                }
                else if (!apiClientInstanceConfiguration.TryGetAuthorizationConfiguration(specificAuthorizationConfigured, out apiClientAuthorization))
                {
                    throw new InvalidOperationException($"The authorization '{specificAuthorizationConfigured}' is not configured");
                }

                endpointAuthorizationConfiguration.Add(endpointConfig.Identifier, apiClientAuthorization);
            }

            // Stored only after everything succeeded, so a failure leaves InstanceConfiguration
            // null and the next request tries again.
            ApiClient.InstanceConfiguration = apiClientInstanceConfiguration.WithAuthorizations(endpointAuthorizationConfiguration);
        }
        catch (Exception e)
        {
            // Every failure surfaces as an InvalidOperationException, which PrepareRequest returns
            // instead of throwing.
            throw new InvalidOperationException($"Instance initialization failed. Requests could not be sent: {e.Message}", e);
        }
    }

    /// <summary>
    /// Replaces the url parameters in the endpoint url
    /// </summary>
    /// <param name="endpoint">The endpoint url</param>
    /// <param name="urlParameters">The url parameters to replace</param>
    /// <returns>The new endpoint url</returns>
    private static string ReplaceUrlParameters(string endpoint, IDictionary<string, string?>? urlParameters = null)
    {
        // Placeholders have the form "{name}". For example "devices/{id}" with id=42 gives
        // "devices/42". A null value removes the placeholder. Values are inserted without
        // encoding, and placeholders with no parameter stay in the URL.
        if (urlParameters == null)
        {
            return endpoint;
        }

        endpoint = urlParameters.Aggregate(endpoint,
            (current, urlParameter) => current.Replace($"{{{urlParameter.Key}}}", urlParameter.Value ?? ""));
        return endpoint;
    }

    /// <summary>
    /// Appends given query parameters
    /// </summary>
    /// <param name="endpoint">The endpoint url</param>
    /// <param name="queryParameters">The query parameters</param>
    /// <returns>The new endpoint url</returns>
    private static string AppendQueryParametersToEndpoint(string endpoint, IDictionary<string, string?>? queryParameters = null)
    {
        if (queryParameters == null)
        {
            return endpoint;
        }

        // QueryHelpers encodes names and values and appends with '?' or '&', depending on whether
        // the URL already has a query.
        return QueryHelpers.AddQueryString(endpoint, queryParameters);
    }

    /// <summary>
    /// Creates a complete endpoint url with parameter replacements
    /// </summary>
    /// <param name="endpoint">The endpoint url</param>
    /// <param name="queryParameters">The query parameters to append</param>
    /// <param name="urlParameters">The url parameters to replace</param>
    /// <returns>The complete endpoint url of the request</returns>
    private static string CreateEndpointUrl(string endpoint, IDictionary<string, string?>? queryParameters, IDictionary<string, string?>? urlParameters)
    {
        // URL parameters are replaced before the query is appended, so a "{x}" inside a query
        // value is never replaced.
        endpoint = ReplaceUrlParameters(endpoint, urlParameters);
        return AppendQueryParametersToEndpoint(endpoint, queryParameters);
    }

    /// <summary>
    /// Outputs a tracing message
    /// </summary>
    /// <param name="message">The message</param>
    /// <param name="exception">An optional exception</param>
    protected void Trace(string message, Exception? exception = null)
    {
        if (!TraceEnabled)
        {
            return;
        }

        if (exception != null)
        {
            Logger.LogError(exception, $"[TRC:{{Id}}] {{Identifier}}: {{Message}}", TraceId, TraceIdentifier, message);
            return;
        }

        Logger.LogInformation($"[TRC:{{Id}}] {{Identifier}}: {{Message}}", TraceId, TraceIdentifier, message);
    }

    /// <summary>
    /// Creates a <see cref="HttpClient"/> instance
    /// </summary>
    /// <returns>A newly build <see cref="HttpClient"/> instance</returns>
    private HttpClient CreateHttpClient()
    {
        HttpClient client;
        // Client choice, highest first: a named client registered for the ApiClient type, then a
        // trusted client named "Trusted_" plus the interface found by OfApiClient (interface IX
        // gives "Trusted_IX"), then the default client.
        if (HttpClientNameRepository.UseNamedClient(ApiClient.GetType(), out var httpClientName))
        {
            client = HttpClientFactory.CreateClient(httpClientName!);
        }
        else if (IsTrustedClient)
        {
            client = HttpClientFactory.CreateClient("Trusted_" + ApiClientInterfaceType!.Name);
        }
        else
        {
            client = HttpClientFactory.CreateClient();
        }

        Trace($"Created HttpClient of name '{httpClientName}'");

        // HttpClient.Timeout rejects zero and negative values with ArgumentOutOfRangeException,
        // which PrepareRequest catches.
        if (FixedRequestTimeoutMilliseconds != null)
        {
            client.Timeout = TimeSpan.FromMilliseconds((double)FixedRequestTimeoutMilliseconds);
            Trace($"Custom Timeout set to '{FixedRequestTimeoutMilliseconds}'");
        }

        // Base URL precedence: UseBaseUrl, then the endpoint's EndpointUrls entry, then the
        // instance BaseUrl. Each must be an absolute URI.
        Uri baseUrl;
        if (!string.IsNullOrEmpty(FixedBaseUrl))
        {
            baseUrl = new Uri(FixedBaseUrl);
        }
        else
        {
            if (ApiClient.InstanceConfiguration.HasCustomBaseUrl<TEndpointEnum>(SelectedEndpoint!, out var customBaseUrl))
            {
                baseUrl = new Uri(customBaseUrl!);
            }
            else
            {
                if (!ApiClient.InstanceConfiguration.HasBaseUrlConfigured())
                {
                    throw new InvalidOperationException("The api client has no base url configured. Either use the property BaseUrl in the configuration section of this api client or prepare the request with a custom base url with calling the method UseBaseUrl of the RequestAccessor");
                }

                baseUrl = ApiClient.InstanceConfiguration.BaseUri!;
            }
        }

        client.BaseAddress = baseUrl;
        Trace($"BaseAddress set to: '{baseUrl}'");

        return client;
    }

    /// <summary>
    /// Gets the response of the response
    /// </summary>
    /// <returns>A tupple with the deserialized response or an exception</returns>
    private async Task<(TResponse? result, Exception? exception)> GetResponseValue()
    {
        // Order matters. A result configured for the status code wins before the failure check, so
        // a configured 404 never reads the body.
        if (TryGetFailStatusCodeResult(out var resultCode))
        {
            return new ValueTuple<TResponse?, Exception?>(resultCode, null);
        }

        if (!Response!.IsSuccessStatusCode)
        {
            ResponseContent = await Response.Content.ReadAsStringAsync();
            ResponseStatusCode = Response.StatusCode;

            var msg = $"Request failed with status code '{(int)Response.StatusCode}' ==> '{Response.ReasonPhrase}': {ResponseContent}";
            // Only non-500 failures pass the response body as the second argument.
            // HandleRequestException shows UserMessage to the caller.
            var exception = Response.StatusCode == HttpStatusCode.InternalServerError
                                ? new UnsuccessfullRequestException(msg)
                                : new UnsuccessfullRequestException(msg, ResponseContent!);

            return new ValueTuple<TResponse?, Exception?>(default, exception);
        }

        // 204 returns default without reading the body, so ResponseContent stays null.
        if (Response.StatusCode == HttpStatusCode.NoContent)
        {
            return new ValueTuple<TResponse?, Exception?>(default, null);
        }

        ResponseContent = await Response.Content.ReadAsStringAsync();
        ResponseStatusCode = Response.StatusCode;

        if (string.IsNullOrEmpty(ResponseContent))
        {
            // This is (default, null), meaning success with a default result rather than a
            // failure.
            return default;
        }

        // Only the exact media type "text/xml" takes the XML path. Any other type, including
        // "application/xml", is parsed as JSON.
        var isXmlResponse = "text/xml".Equals(Response.Content.Headers.ContentType?.MediaType, StringComparison.OrdinalIgnoreCase);
        var charSet = Response.Content.Headers.ContentType?.CharSet;

        var resultType = typeof(TResponse);
        // A string response is returned raw, with no JSON unquoting.
        if (resultType == typeof(string))
        {
            return new ValueTuple<TResponse?, Exception?>((TResponse)(object)ResponseContent, null);
        }

        if (resultType.IsValueType)
        {
            try
            {
                // Convert.ChangeType parses with the current culture. For example "42" becomes 42
                // when TResponse is int.
                var result = (TResponse)Convert.ChangeType(ResponseContent, resultType);
                return new ValueTuple<TResponse?, Exception?>(result, null);
            }
            catch (Exception e)
            {
                var message = $"Cannot change response of '{ResponseContent}' to type of '{resultType.Name}'";
                Logger.LogError(e, "ApiClient > Response parse error");

                return new ValueTuple<TResponse?, Exception?>(default(TResponse), new ResponseTypeException(message, e));
            }
        }

        try
        {
            if (!isXmlResponse)
            {
                var result = JsonConvert.DeserializeObject<TResponse>(ResponseContent);
                return new ValueTuple<TResponse?, Exception?>(result, null);
            }

            var serializer = new XmlSerializer(typeof(TResponse));
            // The body is re-encoded with the charset from the header, or "UTF8" when there is
            // none.
            using (var memoryStream = new MemoryStream(Encoding.GetEncoding(charSet ?? "UTF8").GetBytes(ResponseContent ?? "")))
            {
                var result = (TResponse?)serializer.Deserialize(memoryStream);
                return new ValueTuple<TResponse?, Exception?>(result, null);
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "ApiClient > Response serialization error");

            var message = $"Cannot deserialize response of '{ResponseContent}' to type '{resultType.Name}'";
            return new ValueTuple<TResponse?, Exception?>(default(TResponse), new ResponseTypeException(message, e));
        }
    }

    /// <summary>
    /// Writes the exception to the error log
    /// </summary>
    /// <param name="exception">The exception</param>
    /// <param name="message">The message paired to the exception</param>
    private void LogRequestException(Exception? exception, string message)
    {
        // A null exception, as after cancellation, is logged as a plain error without a stack
        // trace. The host name fills the {ApiClient} slot.
        if (exception == null)
        {
            Logger.LogError(
                "{LogPrefix}[{ApiClient}] {Method} request of endpoint {Endpoint}({EndpointUrl}) failed with an error{Newline1}BaseUrl: {BaseUrl}{Newline3}Timeout: {Timeout}{QueryParameters}{NewLine4}Message: {Result}",
                LogPrefix,
                HttpClient?.BaseAddress?.Host ?? "0.0.0.0",
                RequestMethod,
                SelectedEndpoint,
                EndpointUrl,
                Environment.NewLine,
                HttpClient?.BaseAddress?.ToString() ?? "HTTPCLIENT/NA",
                Environment.NewLine,
                (int)(HttpClient?.Timeout.TotalSeconds ?? 0),
                RequestParameterLogString(" with", QueryParameter, UrlParameter),
                Environment.NewLine,
                message
            );
            return;
        }

        // Connection failures get a short message without the exception, to keep the log compact.
        if (exception is SocketException)
        {
            Logger.LogError(
                "{LogPrefix}[{ApiClient}] {Method} request of endpoint {Endpoint}({EndpointUrl}) failed. Unable to connect to remote",
                LogPrefix,
                HttpClient?.BaseAddress?.Host ?? "0.0.0.0",
                RequestMethod,
                SelectedEndpoint,
                EndpointUrl
            );
            return;
        }

        Logger.LogError(
            exception,
            "{LogPrefix}[{ApiClient}] {Method} request of endpoint {Endpoint}({EndpointUrl}) failed with an exception{Newline1}BaseUrl: {BaseUrl}{Newline3}Timeout: {Timeout}{QueryParameters}{NewLine4}Message: {Result}",
            LogPrefix,
            HttpClient?.BaseAddress?.Host ?? "0.0.0.0",
            RequestMethod,
            SelectedEndpoint,
            EndpointUrl,
            Environment.NewLine,
            HttpClient?.BaseAddress?.ToString() ?? "HTTPCLIENT/NA",
            Environment.NewLine,
            (int)(HttpClient?.Timeout.TotalSeconds ?? 0),
            RequestParameterLogString(" with", QueryParameter, UrlParameter),
            Environment.NewLine,
            message
        );
    }

    /// <summary>
    /// Handles a given exception and provides a response accordingly
    /// </summary>
    /// <param name="response">The http response</param>
    /// <param name="exception">The exception to handle</param>
    /// <returns>A response for the exception</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private RequestResponse<TResponse> HandleRequestException(HttpResponseMessage? response, Exception exception)
    {
        var userFailed = false;
        string clientMessage;
        string logMessage;

        // Types are matched exactly, not by inheritance, so a subclass such as
        // OperationCanceledException falls into the unexpected case. ExecuteRequest unwraps
        // HttpRequestException, so its inner exception type is what arrives here.
        var exType = exception.GetType();
        if (exType == typeof(ResponseTypeException))
        {
            clientMessage = "The request response could not be handled";
            logMessage = "Unable to handle response of request";
        }
        else if (exType == typeof(UnsuccessfullRequestException))
        {
            // Only a non-success HTTP status counts as a user failure, and only then is the status
            // code passed on.
            userFailed = true;
            clientMessage = ((UnsuccessfullRequestException)exception).UserMessage ?? "The request failed";
            logMessage = $"The request failed: {exception.Message}";
        }
        else if (exType == typeof(InvalidOperationException))
        {
            clientMessage = "The request failed. Access to unknown url";
            logMessage = "The request failed: The requestUri must be an absolute URI or BaseAddress must be set";
        }
        else if (exType == typeof(HttpRequestException))
        {
            clientMessage = "The request failed due to network problems";
            logMessage = "The request failed: The request failed due to an underlying issue such as network connectivity, DNS failure, server certificate validation or timeout";
        }
        else if (exType == typeof(UriFormatException))
        {
            clientMessage = "The request failed. Access to invalid url";
            logMessage = "The request failed: The provided request URI is not valid relative or absolute URI";
        }
        else if (exType == typeof(TaskCanceledException))
        {
            clientMessage = "The request failed as it was cancelled";
            logMessage = "The request failed: The request was cancelled";
            // Cancellation is reported without an exception object in both the log and the
            // response.
            exception = null!;
        }
        else if (exType == typeof(ArgumentOutOfRangeException))
        {
            clientMessage = "The request failed due to misconfiguration of the system. Unknown endpoint";
            logMessage = "The request failed. The given endpoint is not configured properly";
        }
        else
        {
            clientMessage = "The request failed with an unexpected error";
            logMessage = $"The request failed with an unexpected error";
        }

        LogRequestException(exception, logMessage);

        // ResponseContent is null when the failure happened before a body was read.
        return RequestResponse
               .FromResponse<TResponse>(response, default!)
               .WithRequestAccessor(this)
               .Failed(clientMessage, exception,
                       userFailed
                           ? ResponseStatusCode
                           : null)
               .WithResponseContent(ResponseContent, ResponseStatusCode, false, logMessage);
    }

    /// <summary>
    /// Creates a string of log message for headers and url parameters
    /// </summary>
    /// <param name="prefix">An optional prefix text</param>
    /// <param name="query">Optional query parameters</param>
    /// <param name="url">Optional url parameters</param>
    /// <returns>Empty string or a string representing the headers and url parameters with values</returns>
    private static string RequestParameterLogString(string prefix, IDictionary<string, string?>? query = null, IDictionary<string, string?>? url = null)
    {
        // Example: prefix " with" with both parts present gives " with (Query: q)(Url: u)". With
        // both parts empty the result is "", so the prefix is dropped too.
        var queryText = query?.LogString() ?? "";
        var urlText = url?.LogString() ?? "";

        if (string.IsNullOrEmpty(queryText) && string.IsNullOrEmpty(urlText))
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(queryText))
        {
            queryText = $"Query: {queryText}";
        }

        if (!string.IsNullOrEmpty(urlText))
        {
            urlText = $"Url: {urlText}";
        }

        var paramLogText = "";

        if (!string.IsNullOrEmpty(queryText))
        {
            paramLogText += $"({queryText})";
        }

        if (!string.IsNullOrEmpty(urlText))
        {
            paramLogText += $"({urlText})";
        }

        if (!string.IsNullOrEmpty(prefix))
        {
            prefix += " ";
        }

        return $"{prefix}{paramLogText}";
    }

    /// <summary>
    /// The endpoint enum selected for the called endpoint
    /// </summary>
    private TEndpointEnum? SelectedEndpoint { get; set; }

    /// <summary>
    /// Create a Bearer <see cref="AuthenticationHeaderValue"/>
    /// </summary>
    /// <param name="accessToken">The access token to use</param>
    /// <returns>A new instance of <see cref="AuthenticationHeaderValue"/> for the bearer token</returns>
    private static AuthenticationHeaderValue BearerAuthorization(string accessToken)
    {
        return new AuthenticationHeaderValue("Bearer", accessToken);
    }

    /// <summary>
    /// Create a Basic <see cref="AuthenticationHeaderValue"/>
    /// </summary>
    /// <param name="authorization">The base64 encoded username and password string</param>
    /// <returns>A new instance of <see cref="AuthenticationHeaderValue"/> for the basic authorization</returns>
    private static AuthenticationHeaderValue BasicAuthorization(string authorization)
    {
        return new AuthenticationHeaderValue("Basic", authorization);
    }

    /// <summary>
    /// Prepares the request options for the call
    /// </summary>
    private Exception? PrepareRequest()
    {
        try
        {
            // Order matters. CreateHttpClient reads InstanceConfiguration, and the logging
            // settings come from it.
            EnsureInstanceConfiguration();
            EnsureLoggingConfiguration();

            HttpClient = CreateHttpClient();

            if (!ApiClient.InstanceConfiguration.TryGetEndpointUrl(SelectedEndpoint!, out var endpointUrl))
            {
                return new ArgumentOutOfRangeException(nameof(SelectedEndpoint));
            }

            // Authorization precedence: UseBearerAuthorization, then UseBasicAuthorization, then
            // the endpoint's configured authorization.
            if (!string.IsNullOrEmpty(FixedBearerAuthorization))
            {
                HttpClient.DefaultRequestHeaders.Authorization = BearerAuthorization(FixedBearerAuthorization);
            }
            else if (!string.IsNullOrEmpty(FixedBasicAuthorization))
            {
                HttpClient.DefaultRequestHeaders.Authorization = BasicAuthorization(FixedBasicAuthorization);
            }
            else
            {
                if (ApiClient.InstanceConfiguration.NeedsAuthentication<TEndpointEnum>(SelectedEndpoint!, out var defaultBearerAuthorization))
                {
                    HttpClient.DefaultRequestHeaders.Authorization = defaultBearerAuthorization;
                }
            }

            // These go to DefaultRequestHeaders. Content headers such as Content-Type make Add
            // throw InvalidOperationException, which is caught below.
            if (RequestHeader != null! && RequestHeader.Any())
            {
                foreach (var (key, value) in RequestHeader)
                {
                    HttpClient.DefaultRequestHeaders.Add(key, value);
                }
            }

            EndpointUrl = endpointUrl;

            var logConfiguration = ApiClient.InstanceConfiguration.GetLogConfiguration();
            // The "Invoking" line is skipped when success details are None and tracing is off.
            if (logConfiguration.SuccessRequestLogDetails == RequestLogLevel.None && !TraceEnabled)
            {
                return null;
            }

            // Tracing forces Information level and always includes parameters.
            var withDetails = TraceEnabled || logConfiguration.SuccessRequestLogDetails == RequestLogLevel.Full;
            Logger.Log(
                TraceEnabled ? LogLevel.Information : logConfiguration.SuccessRequestLogLevel,
                "{LogPrefix}Invoking {Method} api client endpoint {Endpoint}@'{EndpointUrl}'{QueryParameters}",
                LogPrefix,
                RequestMethod,
                SelectedEndpoint,
                endpointUrl,
                withDetails ? RequestParameterLogString(" with", QueryParameter, UrlParameter) : ""
            );

            return null;
        }
        catch (Exception e)
        {
            // The exception is returned, not thrown, so HandleRequestMethodAsync can turn it into
            // a failed response.
            Trace("Exception occurred in PrepareRequest", e);

            return e;
        }
    }

    /// <summary>
    /// Executes the prepared request to the endpoint url
    /// </summary>
    /// <returns>The <see cref="Exception"/> occurred during while making the request</returns>
    private async Task<Exception?> ExecuteRequest()
    {
        Exception? exception;
        var endpoint = CreateEndpointUrl(EndpointUrl!, QueryParameter, UrlParameter);
        Trace($"Using EndpointUrl: '{endpoint}'");
        Encoding? encoding = null;
        // A null encoding name means UTF-8. An empty name leaves encoding null, and StringContent
        // uses its own default. An unknown name throws outside the try blocks, and the outer
        // handler in HandleRequestMethodAsync catches it.
        if (HasXmlData)
        {
            if (XmlDataEncoding == null)
            {
                encoding = Encoding.UTF8;
            }
            else
            {
                if (!string.IsNullOrEmpty(XmlDataEncoding))
                {
                    encoding = Encoding.GetEncoding(XmlDataEncoding);
                }
            }
        }

        // On an exception, Response becomes a new 200 message so later steps never dereference
        // null. HttpRequestException is replaced by its inner exception, and that type is the one
        // ExceptionResponses is checked against.
        switch (RequestMethod)
        {
            case "DELETE":
                try
                {
                    Response = await HttpClient!.DeleteAsync(endpoint);
                    exception = null;
                }
                catch (HttpRequestException e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    exception = e.InnerException ?? e;
                }
                catch (Exception e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    exception = e;
                }

                break;

            case "GET":
                try
                {
                    Response = await HttpClient!.GetAsync(endpoint);
                    exception = null;
                }
                catch (HttpRequestException e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    exception = e.InnerException ?? e;
                }
                catch (Exception e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    exception = e;
                }

                break;

            case "POST":
                // Body precedence is form data, then object/JSON, then XML. With none set, the
                // POST has no content. JsonData wins over ObjectData, and ObjectData is serialized
                // without null properties.
                var content = (HttpContent?)null;
                if (HasFormData)
                {
                    content = new FormUrlEncodedContent(FormData!);
                }
                else if (HasObjectData)
                {
                    content = string.IsNullOrEmpty(JsonData)
                                  ? new StringContent(JsonConvert.SerializeObject(ObjectData, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), new MediaTypeHeaderValue("application/json"))
                                  : new StringContent(JsonData!, new MediaTypeHeaderValue("application/json"));
                }
                else if (HasXmlData)
                {
                    content = encoding == null
                                  ? new StringContent(XmlData!, new MediaTypeHeaderValue("text/xml"))
                                  : new StringContent(XmlData!, encoding, new MediaTypeHeaderValue("text/xml"));
                }

                try
                {
                    Response = await HttpClient!.PostAsync(endpoint, content);
                    // POST returns directly; DELETE and GET fall through to the return at the end.
                    return null;
                }
                catch (HttpRequestException e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    return e.InnerException ?? e;
                }
                catch (Exception e)
                {
                    Response = new HttpResponseMessage(HttpStatusCode.OK);
                    return e;
                }

            // RequestMethod is only ever "GET", "POST" or "DELETE", set by the internal methods.
            default: throw new ArgumentOutOfRangeException(nameof(RequestMethod));
        }

        return exception;
    }

    /// <summary>
    /// Renders the response to the request
    /// </summary>
    /// <param name="fixedSuccessfullResult">A result depending on an external error condition</param>
    /// <returns>A <see cref="ValueTuple"/> with either the successfull response or the exception occurred</returns>
    private async Task<(RequestResponse<TResponse>? response, Exception? exception)>
        HandleResultAsync(TResponse? fixedSuccessfullResult)
    {
        TResponse? result;
        // When an ExceptionResponses entry applied, its fixed result is used and no body is read.
        if (SuccessfullWithException)
        {
            result = fixedSuccessfullResult;
        }
        else
        {
            var resultTmp = await GetResponseValue();

            if (resultTmp.exception != null)
            {
                return new ValueTuple<RequestResponse<TResponse>?, Exception?>(null, resultTmp.exception);
            }

            result = resultTmp.result;
        }

        return new ValueTuple<RequestResponse<TResponse>?, Exception?>(
            RequestResponse
            .FromResponse<TResponse>(Response!, result!)
            .Successfull(ResponseStatusCode)
            .WithRequestAccessor(this)
            .WithResponseContent(ResponseContent, ResponseStatusCode, true, "")
            , null);
    }

    /// <summary>
    /// Indicates a successfull execution despite an exception occurred during the http call
    /// </summary>
    private bool SuccessfullWithException { get; set; }

    /// <summary>
    /// Indicates a successfull execution for any known http status code response
    /// </summary>
    private bool IsSuccessStatusCode()
    {
        // Status codes with a configured result also count as success for logging.
        return SuccessfullWithException || Response!.IsSuccessStatusCode || StatusCodeResponses.ContainsKey((int)Response!.StatusCode);
    }

    /// <summary>
    /// Tries to get the configured response of the failed status code
    /// </summary>
    /// <param name="result">The response of the failed status code</param>
    /// <returns><see langword="true"/> if a response exists for the status code. <see langword="false"/> otherwise</returns>
    private bool TryGetFailStatusCodeResult(out TResponse? result)
    {
        // Only non-2xx codes are looked up, so a configured 2xx code is never used. For example,
        // WithSuccessResponseOn(404, x) makes a 404 return x.
        result = default;
        if (Response!.IsSuccessStatusCode)
        {
            return false;
        }

        if (!StatusCodeResponses.ContainsKey((int)Response.StatusCode))
        {
            return false;
        }

        result = StatusCodeResponses[(int)Response.StatusCode];
        return true;
    }

    /// <summary>
    /// Prepares and possibly writes additional log messages
    /// </summary>
    /// <returns>An <see cref="Exception"/> if any error occurred while trying to log stuff</returns>
    private Exception? PossiblyLogRequestResponseDetails()
    {
        try
        {
            // If the minimal log wrote nothing, a detailed log follows when tracing, or when the
            // raw status is not 2xx and failure details are not None.
            var logged = false;
            if (SuccessRequestLogDetails != RequestLogLevel.None)
            {
                logged = Response!.LogMinimalSuccess(Logger,
                                                     IsSuccessStatusCode(),
                                                     TraceEnabled ? LogLevel.Information : SuccessRequestLogLevel,
                                                     TraceEnabled ? LogLevel.Warning : FailedRequestLogLevel,
                                                     TraceEnabled || FailedRequestLogDetails != RequestLogLevel.None,
                                                     TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                                                     TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                                                     TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                                                     TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full
                );
            }

            if (TraceEnabled && !logged ||
                !logged && (FailedRequestLogDetails != RequestLogLevel.None && !Response!.IsSuccessStatusCode))
            {
                Response!.Log(Logger,
                              IsSuccessStatusCode(),
                              TraceEnabled,
                              true,
                              TraceEnabled ? LogLevel.Warning : FailedRequestLogLevel,
                              TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                              TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                              TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full,
                              TraceEnabled || FailedRequestLogDetails == RequestLogLevel.Full);
            }

            return null;
        }
        catch (Exception e)
        {
            return e;
        }
    }

    /// <summary>
    /// Handles a request for a given http method
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <param name="method">The http method of the request</param>
    /// <returns>The response of the request</returns>
    private async Task<RequestResponse<TResponse>> HandleRequestMethodAsync(TEndpointEnum endpoint, string method)
    {
        // Endpoint and method are stored on the instance, because every later step reads them.
        SelectedEndpoint = endpoint;
        RequestMethod = method;

        try
        {
            var prepareCheckException = PrepareRequest();
            if (prepareCheckException != null)
            {
                return HandleRequestException(Response, prepareCheckException);
            }

            TResponse? successResult = default;

            var executeException = await ExecuteRequest();
            // An exception whose exact type has a registered response continues as a success. Any
            // other exception ends as a failed response.
            if (executeException != null && !ExceptionResponses.ContainsKey(executeException.GetType()))
            {
                return HandleRequestException(Response, executeException);
            }

            SuccessfullWithException = executeException != null && ExceptionResponses.TryGetValue(executeException.GetType(), out successResult);

            // A failure while logging is also reported as a failed request.
            prepareCheckException = PossiblyLogRequestResponseDetails();
            if (prepareCheckException != null)
            {
                return HandleRequestException(Response, prepareCheckException);
            }

            var (successfull, exception) = await HandleResultAsync(successResult);
            if (exception == null)
            {
                return successfull!;
            }

            return HandleRequestException(Response, exception);
        }
        catch (Exception e)
        {
            Logger.LogError("An exception occurred, but this should never happen. Code has to be checked");

            return HandleRequestException(Response, e);
        }
    }

    /// <summary>
    /// Executes a POST request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    private async Task<RequestResponse<TResponse>> PostInternalAsync(TEndpointEnum endpoint)
    {
        return await HandleRequestMethodAsync(endpoint, "POST");
    }

    /// <summary>
    /// Executes a DELETE request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    private async Task<RequestResponse<TResponse>> DeleteInternalAsync(TEndpointEnum endpoint)
    {
        return await HandleRequestMethodAsync(endpoint, "DELETE");
    }

    /// <summary>
    /// Executes a GET request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    private async Task<RequestResponse<TResponse>> GetInternalAsync(TEndpointEnum endpoint)
    {
        return await HandleRequestMethodAsync(endpoint, "GET");
    }

    #endregion Private methods

    #region Interface implementations

    #region IRequestAccessor

    /// <summary>
    /// Provides the <see cref="ApiClient"/> instance
    /// </summary>
    /// <param name="apiClient">The <see cref="ApiClient"/> instance</param>
    public IRequestAccessor<TResponse, TEndpointEnum> OfApiClient(ApiClient apiClient)
    {
        ApiClient = apiClient;
        // Takes the first non-generic interface that derives from IApiClient, excluding IApiClient
        // itself. If several qualify, reflection order decides. If none does, the value is null,
        // which the trusted client name needs.
        ApiClientInterfaceType = apiClient
                                .GetType()
                                .GetInterfaces()
                                .FirstOrDefault(i => typeof(IApiClient).IsAssignableFrom(i) && i != typeof(IApiClient) && !i.IsGenericType);
        return this;
    }

    /// <summary>
    /// Provides a correlation identifier of the calling application
    /// </summary>
    /// <param name="correlationId">The correlation identifier</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithCorrelation(string correlationId)
    {
        CorrelationId = correlationId;
        return this;
    }

    /// <summary>
    /// Configure the request for another Client configuration
    /// </summary>
    /// <param name="clientName">The name configured for the client</param>
    public IRequestAccessor<TResponse, TEndpointEnum> ForClient(string clientName)
    {
        ClientName = clientName;
        return this;
    }

    /// <summary>
    /// Chooses the instance configuration to use
    /// </summary>
    /// <param name="instanceName">The name of the instance configuration<para>Default: <see cref="ApiClientDefaultInstanceNames.DefaultInstanceName"/></para></param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public IRequestAccessor<TResponse, TEndpointEnum> OfInstance(string instanceName)
    {
        // Must come after OfApiClient, because ApiClient is dereferenced here. Changing the
        // instance clears the configuration shared by every accessor of this ApiClient.
        if (string.IsNullOrEmpty(instanceName))
        {
            throw new ArgumentNullException(nameof(instanceName));
        }

        if (instanceName.Equals(UseInstance, StringComparison.OrdinalIgnoreCase))
        {
            return this;
        }

        UseInstance = instanceName;
        ApiClient.InstanceConfiguration = null!;

        return this;
    }

    /// <summary>
    /// Builds the final request with this accessor
    /// </summary>
    /// <param name="name">A query parameter name to add</param>
    /// <param name="value">The value for the given parameter</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithQueryParameter(string name, string? value)
    {
        // Add throws if the same name is given twice.
        QueryParameter.Add(name, value);
        return this;
    }

    /// <summary>
    /// Adds a header to the request
    /// </summary>
    /// <param name="headerName">The header name to add</param>
    /// <param name="headerValue">The header value to add</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithHeader(string headerName, string headerValue)
    {
        RequestHeader.Add(headerName, headerValue);
        return this;
    }

    /// <summary>
    /// Provides a response value if the response of the request failed
    /// </summary>
    /// <param name="resultFunction">A function which provides the response in case of error</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> OnFailedStatus(Func<TResponse?> resultFunction)
    {
        // The as-cast relies on delegate variance, which only applies when TResponse is a
        // reference type; for value types it yields null.
        ResultFunctions.Add(default, resultFunction as Func<object?>);
        return this;
    }

    /// <summary>
    /// Provides a response value if the response of the request has the status code for "Unauthorized" (401) or "Forbidden" (403)
    /// </summary>
    /// <param name="resultFunction">A function which provides the response</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> OnNotAuthorized(Func<TResponse?> resultFunction)
    {
        // Unauthorized (401) and Forbidden (403) share the same function.
        ResultFunctions.Add(HttpStatusCode.Unauthorized, resultFunction as Func<object?>);
        ResultFunctions.Add(HttpStatusCode.Forbidden, resultFunction as Func<object?>);
        return this;
    }

    /// <summary>
    /// Provides a response value if the response of the request has the given status code
    /// </summary>
    /// <param name="status">The http status code</param>
    /// <param name="resultFunction">A function which provides the response</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> OnStatus(HttpStatusCode status, Func<TResponse?> resultFunction)
    {
        ResultFunctions.Add(status, resultFunction as Func<object?>);
        return this;
    }

    /// <summary>
    /// Adds multiple headers to the request
    /// </summary>
    /// <param name="headers">The dictionary with header-name value pairs</param>
    public IRequestAccessor<TResponse, TEndpointEnum> WithHeaders(IDictionary<string, string?> headers)
    {
        foreach (var (name, value) in headers)
        {
            RequestHeader.Add(name, value!);
        }

        return this;
    }

    /// <summary>
    /// Builds the final request with this accessor
    /// </summary>
    /// <param name="name">An url parameter name to add</param>
    /// <param name="value">The value for the given parameter</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithUrlParameter(string name, string? value)
    {
        UrlParameter.Add(name, value);
        return this;
    }

    /// <summary>
    /// Indicate to include the response content in the request response even if response is successful
    /// </summary>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> IncludeResponseContent()
    {
        IncludeResponseContentFlag = true;
        return this;
    }

    /// <summary>
    /// Indicate to include the provided model in the request response even if response is failed
    /// </summary>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> IncludeModelWhenFailed()
    {
        IncludeModelWhenFailedFlag = true;
        return this;
    }

    /// <summary>
    /// Provides a provided timeout
    /// </summary>
    /// <param name="milliseconds">The timeout in milliseconds to give the request</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithRequestTimeout(int? milliseconds)
    {
        // Null leaves any earlier timeout in place.
        if (!milliseconds.HasValue)
        {
            return this;
        }

        FixedRequestTimeoutMilliseconds = milliseconds;
        return this;
    }

    /// <summary>
    /// Provides a base url for the request to be used instead of the configured value of the instance
    /// </summary>
    /// <param name="url">The url to use</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> UseBaseUrl(string? url)
    {
        // Null or empty falls back to the configured base URL.
        FixedBaseUrl = url;
        return this;
    }

    /// <summary>
    /// Adds requests state tracing to the loggers
    /// </summary>
    /// <param name="traceIdentifier">A identifier for the log entries</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithTrace(string traceIdentifier)
    {
        // An empty identifier leaves tracing off.
        if (string.IsNullOrEmpty(traceIdentifier))
        {
            return this;
        }

        TraceEnabled = true;
        TraceIdentifier = traceIdentifier;

        return this;
    }

    /// <summary>
    /// Builds the final request with this accessor
    /// </summary>
    /// <param name="username">The username part of the authorization</param>
    /// <param name="password">The password part of the authorization</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> UseBasicAuthorization(string username, string password)
    {
        // If either part is empty, the call is ignored and the configured authorization applies.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return this;
        }

        // ISO-8859-1 encodes each Latin-1 character as one byte. For example "user" and "pw" give
        // "dXNlcjpwdw==".
        FixedBasicAuthorization = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes($"{username}:{password}"));

        return this;
    }

    /// <summary>
    /// Indicates a fixed bearer authorization
    /// </summary>
    /// <param name="accessToken">The access token to use</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> UseBearerAuthorization(string accessToken)
    {
        // Null or empty falls through to basic or configured authorization.
        FixedBearerAuthorization = accessToken;
        return this;
    }

    /// <summary>
    /// Provides a fixed successfull response if the response of the request has the given status code
    /// </summary>
    /// <param name="httpStatusCode">The http status code</param>
    /// <param name="response">The response to provide</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithSuccessResponseOn(int httpStatusCode, TResponse response)
    {
        // Used only for non-2xx codes. Add throws if the same code is given twice.
        StatusCodeResponses.Add(httpStatusCode, response);
        return this;
    }

    /// <summary>
    /// Provides a fixed successfull response if the response of the request has the given status code
    /// </summary>
    /// <param name="httpStatusCode">The http status code</param>
    /// <param name="response">The response to provide</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithSuccessResponseOn(HttpStatusCode httpStatusCode, TResponse response)
    {
        return WithSuccessResponseOn((int)httpStatusCode, response);
    }

    /// <summary>
    /// Provides a fixed successfull response if the request fails with an exception of the given type
    /// </summary>
    /// <typeparam name="TException">The type of the exception</typeparam>
    /// <param name="response">The response to provide</param>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> WithSuccessResponseOn<TException>(TResponse response)
        where TException : Exception
    {
        // A null or empty-string response is ignored, so that exception type stays a failure.
        if (response == null || typeof(TResponse) == typeof(string) && string.IsNullOrEmpty(response as string))
        {
            return this;
        }

        ExceptionResponses.Add(typeof(TException), response);
        return this;
    }

    /// <summary>
    /// Indicates to use the trusted http client for the request
    /// </summary>
    /// <returns>The <see cref="IRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IRequestAccessor<TResponse, TEndpointEnum> AsTrustedClient()
    {
        IsTrustedClient = true;
        return this;
    }

    #endregion IRequestAccessor

    #region IFormDataRequestAccessor

    /// <summary>
    /// Includes form data to request
    /// </summary>
    /// <param name="fieldName">The name of the field</param>
    /// <param name="fieldValue">The value of the field (must be url encoded)</param>
    /// <returns>The <see cref="IFormDataRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IFormDataRequestAccessor<TResponse, TEndpointEnum> WithFormData(string fieldName, string fieldValue)
    {
        (FormData ??= new Dictionary<string, string>()).Add(fieldName, fieldValue);
        // Form data wins over object, JSON and XML bodies in POST.
        HasFormData = true;
        return this;
    }

    #endregion IFormDataRequestAccessor

    #region IXmlDataRequestAccessor

    /// <summary>
    /// Includes xml data and the given encoding to request
    /// </summary>
    /// <param name="xmlData">The xml data string</param>
    /// <param name="encoding">The name of the encoding<para>Default: <see cref="Encoding.UTF8"/></para></param>
    /// <returns>The <see cref="IXmlDataRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IXmlDataRequestAccessor<TResponse, TEndpointEnum> WithXmlData(string xmlData, string encoding)
    {
        XmlData = xmlData;
        HasXmlData = true;
        // A null encoding means UTF-8 when the request is sent.
        XmlDataEncoding = encoding;
        return this;
    }

    #endregion IXmlDataRequestAccessor

    #region IObjectDataRequestAccessor

    /// <summary>
    /// Includes a object to be send as json data to request
    /// </summary>
    /// <param name="data">The data object which can be serialized by the json serializer</param>
    /// <returns>The <see cref="IObjectDataRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IObjectDataRequestAccessor<TResponse, TEndpointEnum> WithObjectData(object data)
    {
        ObjectData = data;
        // XML data is ignored in POST while object or JSON data is set.
        HasObjectData = true;
        return this;
    }

    /// <summary>
    /// Includes a json string as request content
    /// </summary>
    /// <param name="data">The json string</param>
    /// <returns>The <see cref="IObjectDataRequestAccessor{TResponse,TEndpointEnum}"/> expression</returns>
    public IObjectDataRequestAccessor<TResponse, TEndpointEnum> WithJsonData(string data)
    {
        JsonData = data;
        // Shares the flag with WithObjectData, and a non-empty JsonData wins over ObjectData.
        HasObjectData = true;
        return this;
    }

    /// <summary>
    /// Executes a POST request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    async Task<RequestResponse<TResponse>> IObjectDataRequestAccessor<TResponse, TEndpointEnum>.
        PostAsync(TEndpointEnum endpoint)
    {
        return await PostInternalAsync(endpoint);
    }

    #endregion IObjectDataRequestAccessor

    #region IXmlDataRequestAccessor

    /// <summary>
    /// Executes a POST request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    async Task<RequestResponse<TResponse>> IXmlDataRequestAccessor<TResponse, TEndpointEnum>.
        PostAsync(TEndpointEnum endpoint)
    {
        return await PostInternalAsync(endpoint);
    }

    #endregion IXmlDataRequestAccessor

    #region IFormDataRequestAccessor

    /// <summary>
    /// Executes a POST request
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The response of the request</returns>
    async Task<RequestResponse<TResponse>> IFormDataRequestAccessor<TResponse, TEndpointEnum>.
        PostAsync(TEndpointEnum endpoint)
    {
        return await PostInternalAsync(endpoint);
    }

    #endregion IFormDataRequestAccessor

    #region RequestAccessor

    /// <summary>
    /// Builds the final request for a DELETE method.
    ///
    /// Allowed responseStatusCodes are:
    /// <seealso cref="HttpStatusCode"/>
    /// <see cref="HttpStatusCode.OK"/>
    /// <see cref="HttpStatusCode.Created"/>
    /// <see cref="HttpStatusCode.NoContent"/>
    /// <see cref="HttpStatusCode.Accepted"/>
    /// <see cref="HttpStatusCode.BadRequest"/>
    /// <see cref="HttpStatusCode.Unauthorized"/>
    /// <see cref="HttpStatusCode.NotFound"/>
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The final response of the request</returns>
    public async Task<RequestResponse<TResponse>> DeleteAsync(TEndpointEnum endpoint)
    {
        return await DeleteInternalAsync(endpoint);
    }

    /// <summary>
    /// Builds the final request for a GET method.
    ///
    /// Allowed responseStatusCodes are:
    /// <seealso cref="HttpStatusCode"/>
    /// <see cref="HttpStatusCode.OK"/>
    /// <see cref="HttpStatusCode.Created"/>
    /// <see cref="HttpStatusCode.NoContent"/>
    /// <see cref="HttpStatusCode.Accepted"/>
    /// <see cref="HttpStatusCode.BadRequest"/>
    /// <see cref="HttpStatusCode.Unauthorized"/>
    /// <see cref="HttpStatusCode.NotFound"/>
    /// </summary>
    /// <param name="endpoint">The endpoint enum</param>
    /// <returns>The final response of the request</returns>
    public async Task<RequestResponse<TResponse>> GetAsync(TEndpointEnum endpoint)
    {
        return await GetInternalAsync(endpoint);
    }

    #endregion RequestAccessor

    #endregion Interface implementations
}
