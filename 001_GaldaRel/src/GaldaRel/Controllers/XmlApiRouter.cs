/*
 * Obtains a CCU XML API token for one client. ForUser looks up the client's configuration by
 * username. AddXmlApiAuthorizationAsync then extracts the session id from a URL, checks the
 * installed XML API version, and reuses or creates a token described as "HConnectXmlApi", calling
 * the Homematic API client with the configured host and credentials. Because the router is
 * registered as scoped and keeps the configuration in instance state, ForUser must run before
 * AddXmlApiAuthorizationAsync on the same instance.
 */
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using GaldaRel.Models;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.Homematic.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using DALDANEX.Homematic.ApiClient;
using Microsoft.Extensions.DependencyInjection;

using static DALDANEX.Homematic.ApiClient.Extensions.HomematicApiClientExtensions;
using static System.Web.HttpUtility;

namespace GaldaRel.Controllers
{
    [AutoRegisterScoped(typeof(IXmlApiRouter))]
    public class XmlApiRouter : BaseDiServiceLoggable,
        IXmlApiRouter
    {
        /// <summary>
        /// ForUser moves this to "INITIALIZED" or "USER_NOT_FOUND"; only "INITIALIZED" lets
        /// AddXmlApiAuthorizationAsync proceed.
        /// </summary>
        private string InitializationStatus { get; set; } = "NOT_INITIALIZED";

        private HConnectClientConfiguration ClientConfiguration { get; set; }

        private string CcuAuthUsername => ClientConfiguration.CcuAuthUser;

        private string CcuAuthPassword => ClientConfiguration.CcuAuthPassword;

        private string CcuHostname => ClientConfiguration.HomematicHostname;

        private IHomematicApiClient HomematicApiClient => ServiceProvider.HomematicApiClient();

        public XmlApiRouter(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Returns SidIllegalFormat with sid null for an empty string, a non-absolute URL or a
        /// query without parameters. For an absolute URL ending in "?sid=ab12", the sid is "ab12".
        /// </summary>
        private static bool TryExtractSidFromAuthorizedUrl(string authorizedUrl, out string sid, out XmlApiResultStatus errorState)
        {
            sid = null;

            if (string.IsNullOrEmpty(authorizedUrl))
            {
                errorState = XmlApiResultStatus.SidIllegalFormat;
                return false;
            }

            var isValidUrl = Uri.TryCreate(authorizedUrl, UriKind.Absolute, out var authorizationUri);

            if (!isValidUrl)
            {
                errorState = XmlApiResultStatus.SidIllegalFormat;
                return false;
            }

            NameValueCollection queryParameter = ParseQueryString(authorizationUri.Query);

            if (!queryParameter.HasKeys())
            {
                errorState = XmlApiResultStatus.SidIllegalFormat;
                return false;
            }
            try
            {
                sid = queryParameter["sid"];
            }
            catch (Exception)
            {
                errorState = XmlApiResultStatus.SidIllegalFormat;
                return false;
            }

            errorState = XmlApiResultStatus.Ok;
            return true;
        }

        public IXmlApiRouter ForUser(string username)
        {
            // A failed lookup leaves any earlier configuration in place but changes the status, so
            // the guard in AddXmlApiAuthorizationAsync still refuses the call.
            if (!ServiceProvider.GetRequiredService<IHConnectClientDirectory>().TryGetConfiguration(username, out var clientConfiguration))
            {
                InitializationStatus = "USER_NOT_FOUND";
                return this;
            }

            ClientConfiguration = clientConfiguration;
            InitializationStatus = "INITIALIZED";
            return this;
        }

        public async Task<(XmlApiResultStatus ConnectionBack, string TokenBack)> AddXmlApiAuthorizationAsync(string authorizedCcuUrl)
        {
            if (InitializationStatus != "INITIALIZED" || ClientConfiguration == null)
            {
                throw new InvalidOperationException($"XmlApiRouter is not initialized: {InitializationStatus}");
            }

            // Every non-Ok outcome from here on returns the failing status with a null token; only
            // an Ok result carries a token.
            if (!TryExtractSidFromAuthorizedUrl(authorizedCcuUrl, out var sid, out var errorState))
            {
                return (errorState, null);
            }

            XmlApiInstalledVersionResult installedVersionResult = await HomematicApiClient.GetXmlApiVersion(CcuHostname, CcuAuthUsername, CcuAuthPassword);

            if (installedVersionResult.ResultStatus != XmlApiResultStatus.Ok)
            {
                return (installedVersionResult.ResultStatus, null);
            }

            // Version 2.0 and above passes. For example, version 1.9 returns XmlApiVersionTooOld
            // before any token call is made.
            if (installedVersionResult.InstalledVersion < 2.0M)
            {
                return (XmlApiResultStatus.XmlApiVersionTooOld, null);
            }

            // The session id taken from the URL authorizes both the token listing and the token
            // creation, together with the configured credentials.
            XmlApiTokenListResult tokenListResult = await HomematicApiClient.GetRegisteredTokens(CcuHostname, sid, CcuAuthUsername, CcuAuthPassword);

            if (tokenListResult.ResultStatus != XmlApiResultStatus.Ok)
            {
                return (tokenListResult.ResultStatus, null);
            }

            // The description match ignores case, so an existing token described as
            // "hconnectxmlapi" is returned and repeated calls do not create a second token.
            var token = tokenListResult.Tokens.FirstOrDefault(t => t.Description.Equals("HConnectXmlApi", StringComparison.OrdinalIgnoreCase));

            if (token != null)
            {
                return (XmlApiResultStatus.Ok, token.Token);
            }

            XmlApiCreateTokenResult newTokenResult = await HomematicApiClient.CreateXmlApiToken("HConnectXmlApi", CcuHostname, sid, CcuAuthUsername, CcuAuthPassword);

            // A failed creation returns the creation status with a null token.
            return newTokenResult.ResultStatus != XmlApiResultStatus.Ok ? (newTokenResult.ResultStatus, null) : (XmlApiResultStatus.Ok, newTokenResult.Token);
        }
    }
}
