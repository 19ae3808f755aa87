/*
 * Base for typed API clients whose endpoints are the members of an enum. A subclass passes the
 * service provider to the constructor, which resolves the shared data repository, the
 * configuration and a lazily created logger. The subclass may override the Default hooks, which
 * are read again each time a request is started. A request is built by resolving a request
 * accessor from the container and binding it to this client's name and instance. State for each
 * client, such as the parsed custom configuration, is stored in the repository under the runtime
 * type name, and credentials can be swapped through the Update methods.
 */
using DALDANEX.ApiClient.Enumerations;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.ApiClient.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace DALDANEX.ApiClient.Classes
{
    public abstract class ApiClient<TEndpointEnum> : ApiClient, IApiClient<TEndpointEnum> where TEndpointEnum : Enum
    {
        /// <summary>
        /// The logger is created on first use, with the runtime type as its category.
        /// </summary>
        protected ILogger Logger => LoggerInitializer.Value;
        /// <summary>
        /// Holds the flag from the most recent typed ClientRequest call and is shared by all
        /// requests of this instance.
        /// </summary>
        protected bool AlwaysReturnModel { get; private set; }

        #region service init

        protected IServiceProvider ServiceProvider { get; }
        private IConfiguration Configuration { get; }
        private ApiClientDataRepository ApiClientDataRepository { get; }

        #endregion service init

        #region init methods

        /// <summary>
        /// Resolves an accessor from the container on each call and binds it to the client name.
        /// </summary>
        private IRequestAccessor<TResponse, TEndpointEnum> Request<TResponse>()
        {
            return ServiceProvider.GetRequiredService<IRequestAccessor<TResponse, TEndpointEnum>>().ForClient(ClientName);
        }

        /// <summary>
        /// Overridable hooks. Each returns null unless a subclass overrides it, and all three are
        /// called again on every ClientRequest.
        /// </summary>
        protected virtual IEnumerable<ApiClientEndpoint> DefaultEndpoints() { return null; }

        protected virtual AuthorizationType? DefaultEndpointAuthorization() { return null; }

        protected virtual LogConfiguration DefaultLogConfiguration() { return null; }

        #endregion init methods

        #region client configuration

        /// <summary>
        /// Returns null when nothing is stored under the key or when the stored object is not a
        /// TApiClientData.
        /// </summary>
        protected TApiClientData ApiClientData<TApiClientData>(string key) where TApiClientData : class
        {
            return ApiClientDataRepository.GetData<TApiClientData>(ClientName, key);
        }

        protected void StoreApiClientData(string key, object value)
        {
            ApiClientDataRepository.GetApiClientDataDictionary(ClientName)[key] = value;
        }

        /// <summary>
        /// This is only the type name, without the namespace, and it keys both the stored data and
        /// the ApiClients configuration section. Types with the same name share both.
        /// </summary>
        private string ClientName => GetType().Name;

        private Lazy<ILogger> LoggerInitializer { get; }

        /// <summary>
        /// Reads ApiClients:&lt;ClientName&gt;:Configuration once and caches the result in the
        /// repository. A missing section or a null result returns null without caching, so later
        /// calls look again. A deserialization error is logged and is not cached either.
        /// </summary>
        protected TClientConfiguration ApiClientConfiguration<TClientConfiguration>() where TClientConfiguration : class
        {
            var configurationDataChecked = ApiClientData<string>("ConfigurationDataChecked");
            var configurationData = ApiClientData<TClientConfiguration>("ConfigurationData");

            // Once a parse has succeeded the checked marker is set, so a later call with a
            // different TClientConfiguration gets null here instead of parsing again.
            if (!string.IsNullOrEmpty(configurationDataChecked) || configurationData != null)
            {
                return configurationData;
            }

            var clientConfigurationSection = Configuration.GetSection("ApiClients");

            if (!clientConfigurationSection.Exists())
            {
                return null;
            }

            var thisClientSection = clientConfigurationSection.GetSection(ClientName);

            if (!thisClientSection.Exists())
            {
                return null;
            }

            var thisClientConfiguration = thisClientSection.GetSection("Configuration");

            if (!thisClientConfiguration.Exists())
            {
                return null;
            }

            var configuration = thisClientConfiguration.Serialize();

            if (configuration == null)
            {
                return null;
            }

            try
            {
                // The Serialize extension turns the section into an object, which Json.NET writes
                // to JSON and reads back as TClientConfiguration.
                configurationData = JsonConvert.DeserializeObject<TClientConfiguration>(JsonConvert.SerializeObject(configuration));

                // The marker and the data are stored only after deserialization has succeeded.
                StoreApiClientData("ConfigurationDataChecked", "true");
                StoreApiClientData("ConfigurationData", configurationData);

                return configurationData;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Unable to deserialize the custom api client configuration");
                return null;
            }
        }

        #endregion client configuration

        #region request usage

        protected IRequestAccessor<NoContentResponse, TEndpointEnum> ClientRequest()
        {
            // The hook results are refreshed before OfApiClient(this) is called, so overrides can
            // return different values for each request.
            ProvidedDefaultEndpoints = DefaultEndpoints();
            ProvidedDefaultEndpointAuthorization = DefaultEndpointAuthorization();
            ProvidedDefaultLogConfiguration = DefaultLogConfiguration();
            return Request<NoContentResponse>().OfApiClient(this);
        }

        protected IRequestAccessor<TResponse, TEndpointEnum> ClientRequest<TResponse>(bool alwaysReturnModel = false)
        {
            ProvidedDefaultEndpoints = DefaultEndpoints();
            ProvidedDefaultEndpointAuthorization = DefaultEndpointAuthorization();
            ProvidedDefaultLogConfiguration = DefaultLogConfiguration();
            var clientRequest = Request<TResponse>().OfApiClient(this);
            // The flag is stored on the instance, not on the accessor, so a later ClientRequest
            // call overwrites it. When it is true, IncludeResponseContent and
            // IncludeModelWhenFailed are also applied to the accessor.
            AlwaysReturnModel = alwaysReturnModel;
            return alwaysReturnModel ? clientRequest.IncludeResponseContent().IncludeModelWhenFailed() : clientRequest;
        }

        #endregion request usage

        #region manual configuration

        /// <summary>
        /// Validates the credentials with the ApiClientAuthorization rules: a token together with a
        /// username, for example, is Invalid and throws. It then replaces every updatable endpoint
        /// authorization whose current type is authorizationType. The new credentials may be of a
        /// different type than authorizationType.
        /// </summary>
        public void UpdateAuthorizations(AuthorizationType authorizationType, string username, string password, string accessToken)
        {
            var authorization = new ApiClientAuthorization { Username = username, Password = password, AccessToken = accessToken };
            if (authorization.AuthorizationType == AuthorizationType.Invalid)
            {
                throw new InvalidOperationException($"The passed parameters for the authorization type '{authorizationType}' are invalid");
            }

            InstanceConfiguration.UpdateEndpointAuthorizations(authorizationType, authorization);
        }

        /// <summary>
        /// Applies the same validation for one endpoint. Single throws when that endpoint's entry
        /// is missing, not updatable, or of another type.
        /// </summary>
        public void UpdateAuthorization(Enum endpoint, AuthorizationType authorizationType, string username, string password, string accessToken)
        {
            var authorization = new ApiClientAuthorization { Username = username, Password = password, AccessToken = accessToken };
            if (authorization.AuthorizationType == AuthorizationType.Invalid)
            {
                throw new InvalidOperationException($"The passed parameters for the authorization type '{authorizationType}' are invalid");
            }

            InstanceConfiguration.UpdateEndpointAuthorization(endpoint, authorizationType, authorization);
        }

        #endregion manual configuration

        /// <summary>
        /// Throws ArgumentNullException for a null provider. GetRequiredService throws when the
        /// data repository or IConfiguration is not registered.
        /// </summary>
        protected ApiClient(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            ApiClientDataRepository = ServiceProvider.GetRequiredService<ApiClientDataRepository>();
            Configuration = ServiceProvider.GetRequiredService<IConfiguration>();
            LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
        }
    }
}
