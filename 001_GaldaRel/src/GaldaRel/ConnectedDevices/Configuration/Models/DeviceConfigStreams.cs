/*
 * Builds and holds the set of device-configuration sources used by device discovery: six Homematic
 * lists and one Hue configuration, each wrapped in an IDeviceConfig and stored in
 * DeviceConfigurations by DeviceConfigTypeEnum. SetupConfigStreams chooses a source. The
 * file-cache path opens local files when every cache file exists. The connected-host path first
 * probes the XML API version endpoint on the CCU, then registers one HTTP or delegate source per
 * configuration and fetches them all in one batch. Failures are not thrown; they are recorded
 * through SetErrorMessages, SetStreamFailure and SetApiStateFailure, which callers read back from
 * StreamState, ApiState and ErrorMessages. GetConfiguration is called afterwards to deserialize
 * one entry, so it depends on a setup call having filled DeviceConfigurations.
 */
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Rega.Enums;
using GaldaRel.Homematic.Rega.Interfaces;
using GaldaRel.Models;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.PhilipsHue;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GaldaRel.ConnectedDevices.Configuration.Models
{
    /// <summary>
    /// Stellt die Konfigurationsstreams für die Geräteerkennung bereit.
    /// </summary>
    public class DeviceConfigStreams
    {
        #region Ctor

        /// <summary>
        /// Konstruktor für konkrete Konfigurationen.
        /// </summary>
        /// <param name="clientConfiguration"></param>
        /// <param name="httpClientFactory"></param>
        /// <param name="regaScripts"></param>
        /// <param name="logger"></param>
        /// <param name="clientLogger"></param>
        /// <param name="router"></param>
        /// <param name="appConfiguration"></param>
        public DeviceConfigStreams(HConnectClientConfiguration clientConfiguration, IHttpClientFactory httpClientFactory, IRegaScripts regaScripts, ILogger logger, IGaldaRelClientLogger clientLogger, IHConnectRouter router, IConfiguration appConfiguration)
        {
            // StreamState starts as Successfull and ApiState as None. Nothing in this class sets
            // them back, so once a setup call on an instance records a failure, that state stays
            // for every later call on the same instance.
            StreamState = DeviceConfigStreamStateEnum.Successfull;
            ApiState = DeviceConfigApiStateEnum.None;
            ApiStateErrorMessage = string.Empty;

            // Every dependency is required by this constructor. The parameterless constructor
            // leaves them all null, so on such an instance only the Set methods and the public
            // properties can be used.
            RegaScripts = regaScripts ?? throw new ArgumentNullException(nameof(regaScripts));
            HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            ClientConfiguration = clientConfiguration ?? throw new ArgumentNullException(nameof(clientConfiguration));
            ClientLogger = clientLogger ?? throw new ArgumentNullException(nameof(clientLogger));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Router = router ?? throw new ArgumentNullException(nameof(router));
            AppConfiguration = appConfiguration ?? throw new ArgumentNullException(nameof(appConfiguration));
        }

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public DeviceConfigStreams()
        {
            // Do nothing.
        }
        #endregion

        #region Init
        /// <summary>
        /// Füge vorerst verwendete Id dieser Konfiguration hinzu. Wird nur im Kontext der Geräteerkennung verwendet, um die Log-Meldunge zu einem Ablauf zuzuordnen.
        /// </summary>
        public void SetDeviceDiscoveryId(Guid id)
        {
            // Id has no effect on how streams are built or fetched here; it is stored only for the
            // caller to read.
            Id = id;
        }

        /// <summary>
        /// Streamfehler/Geräteerkennung markieren.
        /// </summary>
        public void SetStreamFailure(DeviceConfigStreamStateEnum streamState)
        {
            // This is the only way StreamState changes after construction. The setup methods call
            // it with Failure on every error path.
            StreamState = streamState;
        }

        /// <summary>
        /// Fehlermeldungen hinterlegen.
        /// </summary>
        /// <param name="errorMessages"></param>
        public void SetErrorMessages(IEnumerable<string> errorMessages)
        {
            // Takes any sequence as it is given. A null sequence is stored unchanged, so readers
            // of ErrorMessages must allow for null.
            ErrorMessages = errorMessages;
        }

        /// <summary>
        /// Api-Fehler markieren.
        /// </summary>
        public void SetApiStateFailure(DeviceConfigApiStateEnum apiState, string errorMessage)
        {
            // The state and the message are always set together, so ApiStateErrorMessage describes
            // the ApiState it was recorded with.
            ApiState = apiState;
            ApiStateErrorMessage = errorMessage;
        }
        #endregion

        #region Public Methoden

        /// <summary>
        /// Stelle die HttpClients ein.
        /// </summary>
        /// <param name="fromFileCache"></param>
        /// <param name="mustUseFileCache">Gibt bei true an, dass der Dateicache oder gar nichts verwendet werden soll (kein Fallback auf die CCU). 
        /// Es wird dann auch nicht geprüft, ob der Dateicache gültig ist.</param>
        /// <param name="xmlApiOnly">Bestimmt, ob HmSp das RegaSkript ausführen darf.</param>
        public async Task<DateTime?> SetupConfigStreams(bool fromFileCache, bool mustUseFileCache = false, bool xmlApiOnly = false)
        {
            // The return value is a UTC timestamp only after a successful fetch from the CCU. Both
            // the cache path and every failure path return null, so callers must check StreamState
            // to tell success from failure.
            if (fromFileCache)
            {
                // The cache path may still fall back to SetupStreamsFromConnectedHost unless
                // mustUseFileCache is true.
                return await SetupStreamsFromFileCache(mustUseFileCache, xmlApiOnly);
            }

            // Requests to the CCU always use ClientConfiguration.UseXmlApiOnly, not the xmlApiOnly
            // argument; that argument only affects how cached sources are labelled.
            return await SetupStreamsFromConnectedHost();
        }
        #endregion

        #region Private Methoden

        /// <summary>
        /// Rufe die Gerätekonfiguration ab.
        /// </summary>
        /// <typeparam name="TConfigurationType">Typ der Konfiguration welche von der Quelle aus deserialisiert werden soll.</typeparam>
        /// <param name="configurationType">Der aufrufender Typ des Geräts/Konfiguration.</param>
        /// <param name="failure">Fehler beim Abruf der Gerätekonfiguration.</param>
        public TConfigurationType GetConfiguration<TConfigurationType>(DeviceConfigTypeEnum configurationType, out DeviceConfigStreamFailure failure)
        {
            // The dictionary indexer throws KeyNotFoundException for a key that was never
            // registered. After a connected-host setup without UseXmlApiOnly, the device list sits
            // under HomematicRegaDevice rather than HomematicDevice. If no setup has run yet,
            // DeviceConfigurations is null.
            var streamConfig = DeviceConfigurations[configurationType];
            // The returned object is cast to the caller's type argument, so the type argument must
            // match the type the entry was built for. For example, HomematicRoom must be paired
            // with RoomList, or the cast throws InvalidCastException.
            return (TConfigurationType)streamConfig.GetConfiguration(out failure);
        }

        /// <summary>
        /// Fehlermeldungen hinterlegen.
        /// </summary>
        /// <param name="errorMessages"></param>
        private void SetErrorMessages(params string[] errorMessages)
        {
            ErrorMessages = errorMessages;
        }

        /// <summary>
        /// Erzeuge eine lesbaren Konfigurationsstream mit beliebig serialisierten Inhalt.
        /// </summary>
        /// <typeparam name="TConfiguration"></typeparam>
        /// <param name="xmlApiOnly"></param>
        /// <returns></returns>
        private IDeviceConfig CreateDeviceConfig<TConfiguration>(bool xmlApiOnly) where TConfiguration : class, new()
        {
            #region Variablen

            // Every local starts as None or empty. A type that matches none of the blocks below
            // keeps configType at None and reaches the throw at the end.
            var configType = DeviceConfigTypeEnum.None;
            var cacheFilename = string.Empty;
            var deviceConfigStreamType = DeviceConfigStreamTypeEnum.None;
            var actionString = string.Empty;
            var notFoundErrorMessage = string.Empty;
            var othersErrorMessage = string.Empty;
            var notFoundApiResult = DeviceConfigApiStateEnum.None;
            var othersApiResult = DeviceConfigApiStateEnum.None;
            var unauthorizedApiResult = DeviceConfigApiStateEnum.None;
            #endregion

            #region Homematic Building Blocks

            // The blocks are separate ifs, not else-ifs, but each compares against a different
            // type, so at most one of them assigns the locals.
            if (typeof(TConfiguration) == typeof(ProgramList))
            {
                actionString = "Get ProgramList() via XML API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                notFoundApiResult = DeviceConfigApiStateEnum.XmlApiNotInstalled;
                othersApiResult = DeviceConfigApiStateEnum.XmlApiResultError;
                // The XML API has no separate authentication result, so a 401 or 403 response is
                // reported the same way as any other error.
                unauthorizedApiResult = othersApiResult;
                configType = DeviceConfigTypeEnum.HomematicProgram;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.ProgramList);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Xml;
            }

            if (typeof(TConfiguration) == typeof(DeviceList))
            {
                // DeviceList is the only type whose source depends on xmlApiOnly: the XML API when
                // true, the TclRega script endpoint when false. The labels, results and stream
                // type all switch together.
                actionString = xmlApiOnly ? "Get DeviceList() via XML API" : "Get DeviceList() via Rega API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                // Traced for xmlApiOnly false: not found gives TclRegaApiNotInstalled, other
                // errors also give TclRegaApiNotInstalled, and unauthorized gives
                // TclRegaAuthenticationRequired. For true, the three results match the other XML
                // lists.
                notFoundApiResult = xmlApiOnly ? DeviceConfigApiStateEnum.XmlApiNotInstalled : DeviceConfigApiStateEnum.TclRegaApiNotInstalled;
                othersApiResult = xmlApiOnly ? DeviceConfigApiStateEnum.XmlApiResultError : DeviceConfigApiStateEnum.TclRegaApiNotInstalled;
                unauthorizedApiResult = xmlApiOnly ? othersApiResult : DeviceConfigApiStateEnum.TclRegaAuthenticationRequired;
                configType = DeviceConfigTypeEnum.HomematicDevice;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.HConnectDeviceList);
                deviceConfigStreamType = xmlApiOnly ? DeviceConfigStreamTypeEnum.Xml : DeviceConfigStreamTypeEnum.Rega;
            }

            if (typeof(TConfiguration) == typeof(RoomList))
            {
                actionString = "Get RoomList() via XML API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                notFoundApiResult = DeviceConfigApiStateEnum.XmlApiNotInstalled;
                othersApiResult = DeviceConfigApiStateEnum.XmlApiResultError;
                unauthorizedApiResult = othersApiResult;
                configType = DeviceConfigTypeEnum.HomematicRoom;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.RoomList);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Xml;
            }

            if (typeof(TConfiguration) == typeof(StateList))
            {
                actionString = "Get StateList() via XML API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                notFoundApiResult = DeviceConfigApiStateEnum.XmlApiNotInstalled;
                othersApiResult = DeviceConfigApiStateEnum.XmlApiResultError;
                unauthorizedApiResult = othersApiResult;
                configType = DeviceConfigTypeEnum.HomematicStateDevice;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.StateList);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Xml;
            }

            // FunctionList fills the HomematicTrade slot and is read from the FunctionList cache
            // file.
            if (typeof(TConfiguration) == typeof(FunctionList))
            {
                actionString = "Get TradeList() via XML API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                notFoundApiResult = DeviceConfigApiStateEnum.XmlApiNotInstalled;
                othersApiResult = DeviceConfigApiStateEnum.XmlApiResultError;
                unauthorizedApiResult = othersApiResult;
                configType = DeviceConfigTypeEnum.HomematicTrade;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.FunctionList);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Xml;
            }

            if (typeof(TConfiguration) == typeof(SysvarList))
            {
                actionString = "Get VariableList() via XML API";
                notFoundErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale konnte nicht erreicht werden. "
                                       + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                othersErrorMessage = "Die Geräteerkennung ist fehlgeschlagen. Die XML-API der Zentrale meldete einen Fehler. "
                                     + "Wahrscheinlich ist die Homematic-Zentrale offline oder nicht erreichbar oder die XML-Api ist dort nicht installiert.";
                notFoundApiResult = DeviceConfigApiStateEnum.XmlApiNotInstalled;
                othersApiResult = DeviceConfigApiStateEnum.XmlApiResultError;
                unauthorizedApiResult = othersApiResult;
                configType = DeviceConfigTypeEnum.HomematicVariable;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.SysvarList);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Xml;
            }
            #endregion

            #region Philips Hue Building Blocks

            // The Hue block sets no error texts or API results, so its DeviceConfig keeps empty
            // messages and None for NotFound, Unauthorized and Others.
            if (typeof(TConfiguration) == typeof(HueConfiguration))
            {
                actionString = "Get HueConfiguration() via Philips Hue API";
                configType = DeviceConfigTypeEnum.HueConfiguration;
                cacheFilename = FileCacheFile(DeviceConfigFileCacheEnum.HueDevicelist);
                deviceConfigStreamType = DeviceConfigStreamTypeEnum.Json;
            }
            #endregion

            // An unsupported type argument fails at once instead of producing a DeviceConfig with
            // no type or cache file.
            if (configType == DeviceConfigTypeEnum.None)
            {
                throw new InvalidOperationException($"Type {typeof(TConfiguration)} cannot be used as a configuration type");
            }

            // Encoding and StreamsAreFromCache are read from this instance at this moment, so
            // callers must set both before calling this method. In cache mode a FileStream is
            // opened immediately with FileMode.Open, which throws if the file has vanished since
            // the existence check. Otherwise Stream is left null here.
            var deviceConfig = new DeviceConfig<TConfiguration>
            {
                Logger = Logger,
                ConfigType = configType,
                CacheFilename = cacheFilename,
                DeviceConfigStreamType = deviceConfigStreamType,
                Encoding = Encoding,
                StreamIsFromCache = StreamsAreFromCache,
                Stream = StreamsAreFromCache ? new FileStream(cacheFilename, FileMode.Open) : null,
                ActionString = actionString,
                NotFoundErrorMessage = notFoundErrorMessage,
                OthersErrorMessage = othersErrorMessage,
                NotFoundApiResult = notFoundApiResult,
                UnauthorizedApiResult = unauthorizedApiResult,
                OthersApiResult = othersApiResult,
                ClientLogger = ClientLogger,
                AppConfiguration = AppConfiguration
            };
            // The DeviceConfig receives the opened FileStream, and this class keeps no reference
            // to it.
            return deviceConfig;
        }

        /// <summary>
        /// Abfrage komplettem Dateipfad für Dateicaches
        /// </summary>
        /// <param name="fileCache"></param>
        /// <returns></returns>
        private string FileCacheFile(DeviceConfigFileCacheEnum fileCache)
        {
            // The enum member name becomes part of the file name. For example, ProgramList under a
            // configuration path P gives P/GaldaRel.ProgramList.xml. Every cache file, including
            // the Hue one, gets the .xml suffix.
            return Path.Combine(ClientConfiguration.ClientConfigurationPath, $"GaldaRel.{fileCache}.xml");
        }

        /// <summary>
        /// Stelle die HttpClients ein.
        /// </summary>
        /// <param name="mustUseFileCache">Gibt bei true an, dass der Dateicache oder gar nichts verwendet werden soll (kein Fallback auf die CCU). 
        /// Es wird dann auch nicht geprüft, ob der Dateicache gültig ist.</param>
        /// <param name="xmlApiOnly"></param>
        private async Task<DateTime?> SetupStreamsFromFileCache(bool mustUseFileCache, bool xmlApiOnly)
        {
            // Validity only means that every cache file exists; neither age nor content is
            // checked.
            if (FileCacheIsValid)
            {
                Logger.LogInformation("Getting Homematic configuration from filecache...");
                // Both values must be set before the CreateDeviceConfig calls below, because each
                // call copies them and, with StreamsAreFromCache true, opens its file. Cached
                // files are read as UTF-8, while CCU responses use ISO-8859-1.
                StreamsAreFromCache = true;
                Encoding = Encoding.UTF8;
                // All seven entries are created together. A missing file or an unsupported type
                // throws out of this initializer, and DeviceConfigurations is then not replaced.
                DeviceConfigurations = new Dictionary<DeviceConfigTypeEnum, IDeviceConfig>
                {
                    {DeviceConfigTypeEnum.HomematicProgram, CreateDeviceConfig<ProgramList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HomematicDevice, CreateDeviceConfig<DeviceList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HomematicRoom, CreateDeviceConfig<RoomList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HomematicStateDevice, CreateDeviceConfig<StateList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HomematicTrade, CreateDeviceConfig<FunctionList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HomematicVariable, CreateDeviceConfig<SysvarList>(xmlApiOnly)},
                    {DeviceConfigTypeEnum.HueConfiguration, CreateDeviceConfig<HueConfiguration>(xmlApiOnly)}
                };
                // A cache load reports success by leaving StreamState untouched and returning no
                // timestamp.
                return null;
            }

            // With mustUseFileCache, missing files mark the streams as failed without touching
            // ApiState, and no request is made to the CCU.
            if (mustUseFileCache)
            {
                SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                return null;
            }

            // Falls back to a full fetch, which also resets Encoding and StreamsAreFromCache for
            // the live sources.
            Logger.LogWarning("Cannot get Homematic configuration from filecache. Files missing. Refreshing config from CCU...");
            return await SetupStreamsFromConnectedHost();
        }

        /// <summary>
        /// Stelle die HttpClients ein.
        /// </summary>
        private async Task<DateTime?> SetupStreamsFromConnectedHost()
        {
            Logger.LogTrace("Getting Homematic configuration from CCU...");
            ClientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Getting configuration from CCU...");
            // The live XML API responses are decoded as ISO-8859-1; the flag is cleared so
            // CreateDeviceConfig opens no cache files.
            Encoding = Encoding.GetEncoding("ISO-8859-1");
            StreamsAreFromCache = false;

            // This client is used only for the version probe, and its 3-second timeout applies to
            // that probe alone. Each configuration below gets its own client through
            // SetupHttpClient.
            var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
            httpClient.Timeout = TimeSpan.FromSeconds(3);
            httpClient.BaseAddress = ClientConfiguration.HomematicXmlApiUri;
            httpClient.DefaultRequestHeaders.Accept.Clear();
            // The CCU authorization is attached to this probe client, so a protected CCU can
            // answer the version request.
            ClientConfiguration.AddCcuAuthorization(httpClient);
            try
            {
                // XMLAPI
                var responseMessage = await httpClient.GetAsync(VersionUrl);
                // Any non-2xx response ends setup before any list is requested. A 404 is read as
                // the XML API add-on being absent; every other status counts as an XML API result
                // error.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var errorMessage = $"The request to the XMLAPI returned a non success status code of '{responseMessage.StatusCode}'";
                    Logger.LogError("[{User}] XMLAPI Error: {Message}", ClientConfiguration.Username, errorMessage);
                    SetErrorMessages($"XMLAPI Error: {errorMessage}");
                    SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                    SetApiStateFailure(responseMessage.StatusCode == HttpStatusCode.NotFound ? DeviceConfigApiStateEnum.XmlApiNotInstalled : DeviceConfigApiStateEnum.XmlApiResultError, $"XMLAPI: {errorMessage}");
                    return null;
                }

                // A body that cannot be parsed throws here and is handled by the general catch
                // below, which reports XmlApiNotInstalled.
                var versionModel = XmlApiVersionModel.FromStream(await responseMessage.Content.ReadAsStreamAsync());
                // The comparison is decimal, so 1.10 is rejected and 1.12 or 1.20 is accepted.
                if (versionModel.Version < 1.12m)
                {
                    // XMLAPI Versionsnummer weicht von regulärer CCU-Versionsnummer ab.
                    #region Folgende Versionsnummern sind bekannt:
                    /*
                     * Firmware      CCU-Versionsnummer  XMLAPI-Version
                     *
                     * 2.19.16       1.31.9              1.20
                     *
                     * 2.15.25       1.17.8              1.14
                     *               1.17.7 
                     *
                     * 2.13.10       1.15.14             1.12
                     *
                     * 2.13.7        1.15.11             1.10
                     * 2.13.5        1.15.7              1.08
                     *
                     * 2.11.6        1.13.9              1.06
                     * 2.11.5        1.13.3              1.04
                     * 2.11.3        1.13.1              1.02
                     * 2.11.2        1.13.0              1.00
                     *
                     * 2.9.18        1.11.24             0.18
                     * 2.9.16        1.11.21             0.16
                     * 2.9.13        1.11.17             0.13
                     * 2.9.11        1.11.14             0.11
                     * 2.9.10        1.11.12             0.10
                     * 2.9.1         1.11.4              0.4
                     */
                    #endregion

                    var errorMessage = "The installed version of the XMLAPI is a not supported version";
                    // Like the status-code path, this records all three failure markers and
                    // returns before DeviceConfigurations is touched, so any earlier dictionary
                    // stays in place.
                    Logger.LogError("[{User}] XMLAPI Error: {Message}", ClientConfiguration.Username, errorMessage);
                    SetErrorMessages($"XMLAPI Error: {errorMessage}");
                    SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                    SetApiStateFailure(DeviceConfigApiStateEnum.XmlApiVersionNotSupported, $"XMLAPI: {errorMessage}");
                    return null;
                }
            }
            catch (HttpRequestException ex)
            {
                var errorMessage = "Api request possibly failed with a network failure";
                Logger.LogError("[{User}] XMLAPI Error: {Message} ==> {Error}", ClientConfiguration.Username, errorMessage, ex.Message);
                SetErrorMessages($"XMLAPI Error: {errorMessage}");
                SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                SetApiStateFailure(DeviceConfigApiStateEnum.NetworkFailure, $"XMLAPI: {errorMessage}");
                return null;
            }
            catch (TaskCanceledException ex)
            {
                var errorMessage = "Api request not finished. A timeout occurred";
                Logger.LogError("[{User}] XMLAPI Error: {Message} ==> {Error}", ClientConfiguration.Username, errorMessage, ex.Message);
                SetErrorMessages($"XMLAPI Error: {errorMessage}");
                SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                SetApiStateFailure(DeviceConfigApiStateEnum.RequestTimeout, $"XMLAPI: {errorMessage}");
                return null;
            }
            catch (Exception ex)
            {
                var errorMessage = "Api request not finished. An exception occurred";
                Logger.LogError("[{User}] XMLAPI Error: {Message} ==> {Error}", ClientConfiguration.Username, errorMessage, ex.Message);
                SetErrorMessages($"XMLAPI Error: {errorMessage}");
                SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                // Any other exception, including a failed version parse, is reported as
                // XmlApiNotInstalled.
                SetApiStateFailure(DeviceConfigApiStateEnum.XmlApiNotInstalled, $"XMLAPI: {errorMessage}");
                return null;
            }

            // Versionscheck OK, fahre fort...
            DeviceConfigurations = new Dictionary<DeviceConfigTypeEnum, IDeviceConfig>();

            // In XML-API-only mode the device list comes from devicelist.cgi, with show_remote set
            // to 1, under HomematicDevice. Otherwise a Rega script is posted to tclrega.exe under
            // HomematicRegaDevice. Exactly one of the two keys is present after this step.
            if (ClientConfiguration.UseXmlApiOnly)
            {
                // Wenn Anwender nur die XMLAPI verwenden möchte, auch HmIP-Geräte holen.
                DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicDevice, CreateDeviceConfig<DeviceList>(true)
                    .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, DeviceListUrl, 60)
                    .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization)
                    .WithQueryParameter("show_remote", "1"));
            }
            else
            {
                // The Rega source is sent as a POST whose body is the GetDevices script, with
                // basic authentication built from the CCU credentials, and it gets 90 where the
                // XML API sources get 60.
                DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicRegaDevice, CreateDeviceConfig<DeviceList>(false)
                    .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Post, ClientConfiguration.HomematicTclRegaUri, TclRegaUrl, 90)
                    .WithBasicAuthentication(ClientConfiguration.CcuAuthUser, ClientConfiguration.CcuAuthPassword)
                    .WithContent(RegaScripts.GetRegaScriptContent(RegaScriptType.GetDevices)));
            }

            // The XML API sources pass the sid query parameter from XmlApiAuthorization; the state
            // list also passes show_remote=1.
            DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicStateDevice, CreateDeviceConfig<StateList>(ClientConfiguration.UseXmlApiOnly)
                .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, StateListUrl, 60)
                .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization)
                .WithQueryParameter("show_remote", "1"));

            DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicTrade, CreateDeviceConfig<FunctionList>(ClientConfiguration.UseXmlApiOnly)
                .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, FunctionListUrl, 60)
                .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization));

            DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicRoom, CreateDeviceConfig<RoomList>(ClientConfiguration.UseXmlApiOnly)
                .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, RoomListUrl, 60)
                .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization));

            DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicProgram, CreateDeviceConfig<ProgramList>(ClientConfiguration.UseXmlApiOnly)
                .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, ProgramListUrl, 60)
                .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization));

            DeviceConfigurations.Add(DeviceConfigTypeEnum.HomematicVariable, CreateDeviceConfig<SysvarList>(ClientConfiguration.UseXmlApiOnly)
                .SetupHttpClient(HttpClientFactory, HttpClientMethodEnum.Get, ClientConfiguration.HomematicXmlApiUri, SysvarListUrl, 60)
                .WithQueryParameter("sid", ClientConfiguration.XmlApiAuthorization));

            // The Hue entry makes no HTTP request; it is filled by calling
            // Router.GetVirtualHueDevices with the client username.
            DeviceConfigurations.Add(DeviceConfigTypeEnum.HueConfiguration, CreateDeviceConfig<HueConfiguration>(ClientConfiguration.UseXmlApiOnly)
                .SetupDelegate(Router.GetVirtualHueDevices, ClientConfiguration.Username));

            // All registered sources are fetched together through GetConfigurations, and one
            // combined result is returned with success flag, API state and messages.
            var deviceConfigPerformanceResult = await DeviceConfigurations.GetConfigurations(Logger, ClientLogger);
            // A result whose API state is still None counts as success even if IsSuccessResult is
            // false, so a failure that assigns no API state does not fail discovery.
            if (deviceConfigPerformanceResult.IsSuccessResult || deviceConfigPerformanceResult.DeviceConfigApiState == DeviceConfigApiStateEnum.None)
            {
                // The UTC time of a successful fetch is the only non-null value either setup path
                // returns.
                return DateTime.UtcNow;
            }

            Logger.LogDebug("DeviceDiscovery failed. Preparing result");

            // A null message list is logged but still stored, so ErrorMessages can be null after a
            // failure.
            if (deviceConfigPerformanceResult.ErrorMessages == null)
            {
                Logger.LogError("ErrorMessages from httpResponseTask was null");
            }

            // The failure is recorded in the same three steps as the version-check failures, with
            // the state and message taken from the combined result. DeviceConfigurations keeps the
            // sources that were just built.
            SetErrorMessages(deviceConfigPerformanceResult.ErrorMessages);
            SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
            SetApiStateFailure(deviceConfigPerformanceResult.DeviceConfigApiState, deviceConfigPerformanceResult.DeviceConfigApiErrorMessage);
            return null;
        }
        #endregion

        #region Public Eigenschaften
        /// <summary>
        /// Id des Streams. Wird für die Geräteerkennung benötigt.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Bestimmt den Streamzustand.
        /// </summary>
        public DeviceConfigStreamStateEnum StreamState { get; private set; }

        /// <summary>
        /// Bestimmt den Apizustand.
        /// </summary>
        public DeviceConfigApiStateEnum ApiState { get; private set; }

        /// <summary>
        /// Fehlermeldungen für Streamfehler.
        /// </summary>
        public IEnumerable<string> ErrorMessages { get; private set; }

        /// <summary>
        /// Fehlermeldung für Api-Fehler.
        /// </summary>
        public string ApiStateErrorMessage { get; private set; }

        /// <summary>
        /// Wird im Zusammenhang mit der Geräteerkennung benötigt. Bestimmt, ob der Status des Streams oder der Api bereits in die finale Log-Tabelle geschrieben worden ist.
        /// </summary>
        public bool FinalErrorStateReported { get; set; }
        #endregion

        #region Propertys
        /// <summary>
        /// These dependencies are assigned only by the full constructor and are null on an instance
        /// created with the parameterless one.
        /// </summary>
        private IGaldaRelClientLogger ClientLogger { get; }
        private ILogger Logger { get; }
        private IHttpClientFactory HttpClientFactory { get; }
        private IRegaScripts RegaScripts { get; }
        private HConnectClientConfiguration ClientConfiguration { get; }
        private IHConnectRouter Router { get; }
        private IConfiguration AppConfiguration { get; }

        /// <summary>
        /// Pfad zur XMLAPI-Versionsinformationsseite
        /// </summary>
        private static string VersionUrl => "/addons/xmlapi/version.cgi";

        /// <summary>
        /// Pfad zur TclRega-Seite.
        /// </summary>
        private static string TclRegaUrl => "/tclrega.exe";

        /// <summary>
        /// Pfad zur XMLAPI-Gerätelistenseite
        /// </summary>
        private static string DeviceListUrl => "/addons/xmlapi/devicelist.cgi";

        /// <summary>
        /// Pfad zur XMLAPI-Statuslistenseite
        /// </summary>
        private static string StateListUrl => "/addons/xmlapi/statelist.cgi";

        /// <summary>
        /// Pfad zur XMLAPI-Funktionslistenseite
        /// </summary>
        private static string FunctionListUrl => "/addons/xmlapi/functionlist.cgi";

        /// <summary>
        /// Pfad zur XMLAPI-Raumlistenseite
        /// </summary>
        private static string RoomListUrl => "/addons/xmlapi/roomlist.cgi";

        /// <summary>
        /// Pfad zur XMLAPI-Programmlistenseite
        /// </summary>
        private static string ProgramListUrl => "/addons/xmlapi/programlist.cgi";

        /// <summary>
        /// Pfad zur XMLAPI-Systemvariablenlistenseite
        /// </summary>
        private static string SysvarListUrl => "/addons/xmlapi/sysvarlist.cgi";

        /// <summary>
        /// Meldet, ob alle Filecaches gültig sind.
        /// </summary>
        private bool FileCacheIsValid
        {
            // Enum.GetValues returns every declared member, and Distinct merges members that share
            // a numeric value, so each file name is checked once. The check touches the file
            // system on every read of this property.
            get { return Enum.GetValues(typeof(DeviceConfigFileCacheEnum)).Cast<DeviceConfigFileCacheEnum>().Distinct().All(fileCache => File.Exists(FileCacheFile(fileCache))); }
        }

        /// <summary>
        /// Meldet, ob die Konfiguration vom Dateicache abgerufen worden ist.
        /// </summary>
        private bool StreamsAreFromCache { get; set; }

        /// <summary>
        /// Kodierung der XmlApi-HttpClients.
        /// </summary>
        private Encoding Encoding { get; set; }

        /// <summary>
        /// Ruft das Dictionary mit den Gerätekonfigurations ab.
        /// </summary>
        public Dictionary<DeviceConfigTypeEnum, IDeviceConfig> DeviceConfigurations { get; private set; }
        #endregion
    }
}
