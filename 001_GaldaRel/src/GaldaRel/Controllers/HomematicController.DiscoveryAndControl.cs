/*
 * Exposes the Homematic controller's POST endpoints for the smart-home voice integration: it lists
 * queryable channels per device category, reports ignored channels, runs or reuses device
 * discovery, dispatches configuration actions, queues state queries and executes device control
 * actions. Most actions carry an encrypted-transfer filter attribute and read their request
 * through GetModel and the Gateway property. On most response paths EncryptModelResult is called
 * just before Content returns the result string. The gateway's DiscoveredDevices cache links the
 * endpoints: DiscoverDevices fills it when it is empty or a forced discovery is requested, and
 * QueryStateRequest reads it to find the target device.
 */
using DalSoft.Hosting.BackgroundQueue;
using GaldaRel.BackgroundQueueHandler;
using GaldaRel.Controllers.Base;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.HttpFilter;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using GaldaRel.Models.Channels;
using GaldaRel.Models.Controller;
using DALDANEX.Encryption;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GaldaRel.NetConfig;
using GaldaRel.Models.ClientLog;
using GaldaRel.ConnectedDevices.Configuration.Models;

namespace GaldaRel.Controllers
{
    public partial class HomematicController : BaseController
    {

        /// <summary>
        /// Builds the list of queryable channels. Each device category is fetched from the gateway
        /// and then scanned once for each datapoint of interest, and the matches are collected into
        /// one shared dictionary.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
        public ActionResult HomematicQueryChannels([FromBody] EncryptedTransferObject transferObject)
        {
            // Materialized once so every IdentifyQueryChannels call below works on the same
            // snapshot of valid devices instead of re-enumerating the gateway.
            List<AlexaSmartHomeDevice> allDevices = Gateway.GetAllValidAlexaSmartHomeDevices().ToList();


            // The message says "from cache" because nothing here contacts the central unit
            // directly; everything comes from Gateway getters.
            Logger.LogInformation("HomematicQueryChannels requested. Returning channels from cache");

            // Keyed by an int and passed by reference into every IdentifyQueryChannels call, so
            // channels from all categories and datapoints accumulate here. How a key that is
            // already present is handled is decided inside IdentifyQueryChannels.
            Dictionary<int, HomematicQueryChannel> allChannels = new();

            //DOOR_SHUTTER:
            Dictionary<int, AlexaSmartHomeDevice> doorDevices = Gateway.GetAlexaShutterDevices(string.Empty, string.Empty, HomematicTradeEnum.Door);
            // A category can be scanned several times with different datapoints. Doors, for
            // example, are checked once for their on/off state (door shutter info) and once for
            // low battery.
            IdentifyQueryChannels(allDevices, allChannels, doorDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.DoorShutterInformation);
            IdentifyQueryChannels(allDevices, allChannels, doorDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //WINDOW_SHUTTER:
            Dictionary<int, AlexaSmartHomeDevice> windowDevices = Gateway.GetAlexaShutterDevices(string.Empty, string.Empty, HomematicTradeEnum.Window);
            IdentifyQueryChannels(allDevices, allChannels, windowDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.WindowShutterInformation);
            IdentifyQueryChannels(allDevices, allChannels, windowDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //MISSING_SHUTTER:
            Dictionary<int, AlexaSmartHomeDevice> tradeMissingDevices = Gateway.GetAlexaMissingShutterDevices(string.Empty, string.Empty, new List<HomematicTradeEnum>() { HomematicTradeEnum.Door, HomematicTradeEnum.Window });
            // Door and window devices without a trade assignment are collected separately and
            // checked only for on/off state, tagged as MissingTrade.
            IdentifyQueryChannels(allDevices, allChannels, tradeMissingDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.MissingTrade);

            //THERMOSTAT:
            Dictionary<int, AlexaSmartHomeDevice> heaterDevices = Gateway.GetAlexaHeaterDevices(string.Empty, string.Empty, getResultsForStateChannels: true);
            IdentifyQueryChannels(allDevices, allChannels, heaterDevices, OperationDatapointNameEnum.getTemperature, HomematicQueryChannelInformationEnum.TemperatureInformation);
            IdentifyQueryChannels(allDevices, allChannels, heaterDevices, OperationDatapointNameEnum.getHumidity, HomematicQueryChannelInformationEnum.HumidityInformation);
            IdentifyQueryChannels(allDevices, allChannels, heaterDevices, OperationDatapointNameEnum.controlMode, HomematicQueryChannelInformationEnum.HeaterStateInformation);
            IdentifyQueryChannels(allDevices, allChannels, heaterDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //LIGHT:
            Dictionary<int, AlexaSmartHomeDevice> lightDevices = Gateway.GetAlexaLightDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, lightDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.LightStateInformation);
            IdentifyQueryChannels(allDevices, allChannels, lightDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //SOCKET:
            Dictionary<int, AlexaSmartHomeDevice> socketDevices = Gateway.GetAlexaSocketDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, socketDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.SocketStateInformation);
            IdentifyQueryChannels(allDevices, allChannels, socketDevices, OperationDatapointNameEnum.queryPower, HomematicQueryChannelInformationEnum.PowerInformation);
            IdentifyQueryChannels(allDevices, allChannels, socketDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //WEATHER:
            Dictionary<int, AlexaSmartHomeDevice> weatherDevices = Gateway.GetAlexaWeatherDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryTemperature, HomematicQueryChannelInformationEnum.TemperatureInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryHumidity, HomematicQueryChannelInformationEnum.HumidityInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryRainingState, HomematicQueryChannelInformationEnum.RainingStateInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryWindSpeed, HomematicQueryChannelInformationEnum.WindInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.querySunshineDuration, HomematicQueryChannelInformationEnum.SunshineInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryBrightness, HomematicQueryChannelInformationEnum.BrightnessInformation);
            IdentifyQueryChannels(allDevices, allChannels, weatherDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //MOTION:
            Dictionary<int, AlexaSmartHomeDevice> motionDevices = Gateway.GetAlexaMotionDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, motionDevices, OperationDatapointNameEnum.queryMotion, HomematicQueryChannelInformationEnum.MotionInformation);
            IdentifyQueryChannels(allDevices, allChannels, motionDevices, OperationDatapointNameEnum.queryBrightness, HomematicQueryChannelInformationEnum.BrightnessInformation);

            //SWITCH:
            Dictionary<int, AlexaSmartHomeDevice> switchDevices = Gateway.GetAlexaSwitchControlDevices(string.Empty, string.Empty);
            // Switches and remotes are scanned only for low battery; their control state is not
            // offered as a query channel here.
            IdentifyQueryChannels(allDevices, allChannels, switchDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //REMOTE:
            Dictionary<int, AlexaSmartHomeDevice> remoteDevices = Gateway.GetAlexaRemoteControlDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, remoteDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //LOUVRE:
            Dictionary<int, AlexaSmartHomeDevice> louvreDevices = Gateway.GetAlexaLouvreDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, louvreDevices, OperationDatapointNameEnum.queryOnOffState, HomematicQueryChannelInformationEnum.LouvreStateInformation);
            IdentifyQueryChannels(allDevices, allChannels, louvreDevices, OperationDatapointNameEnum.queryLowbat, HomematicQueryChannelInformationEnum.LowbatInformation);

            //SMOKE_DETECTOR:
            Dictionary<int, AlexaSmartHomeDevice> smokeDetectorDevices = Gateway.GetAlexaSmokeDetectorDevices(string.Empty, string.Empty);
            IdentifyQueryChannels(allDevices, allChannels, smokeDetectorDevices, OperationDatapointNameEnum.queryAlarmTestError, HomematicQueryChannelInformationEnum.AlarmTestErrorInformation);
            IdentifyQueryChannels(allDevices, allChannels, smokeDetectorDevices, OperationDatapointNameEnum.querySmokeChamberError, HomematicQueryChannelInformationEnum.SmokeChamberErrorInformation);
            IdentifyQueryChannels(allDevices, allChannels, smokeDetectorDevices, OperationDatapointNameEnum.querySmokeState, HomematicQueryChannelInformationEnum.SmokeAlarmInformation);

            // Flattens the accumulated dictionary. Only the values go into the response, and the
            // int keys are dropped.
            List<HomematicQueryChannel> channels = allChannels.Values.ToList();

            // The full channel list is written to the log as JSON only for the fixed demo account
            // name, compared case-insensitively, so normal accounts get just the summary log line.
            if(Gateway.ClientConfiguration.Username.Equals("demo.user", StringComparison.OrdinalIgnoreCase))
            {
                var json = JsonConvert.SerializeObject(channels);

                Logger.LogInformation("Query channels: {Json}", json);
            }

            // Called before building the content so the response produced below is encrypted.
            EncryptModelResult();

            return Content(AlexaConnectedHomeResult.GetHomematicQueryChannelsConfirmation(channels));
        }


        /// <summary>
        /// Returns only the ignored channels whose reason is DeviceTypeNotSupported. The sibling
        /// endpoint HomematicChannelsIgnoredByRule returns the complement, so together they cover
        /// every ignored channel of the gateway exactly once.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
        public ActionResult HomematicChannelsNotSupported([FromBody] EncryptedTransferObject transferObject)
        {
            Logger.LogInformation("HomematicChannelsNotSupported requested. Returning channels from cache");

            List<IgnoredDeviceChannel> ignoredDeviceChannels = IgnoredDeviceChannel.OfGateway(Gateway).Where(idc => idc.IgnoreReasonValue == IgnoredDeviceChannelReason.DeviceTypeNotSupported).ToList();

            EncryptModelResult();

            return Content(AlexaConnectedHomeResult.GetHomematicChannelsIgnoredNotSupportedConfirmation(ignoredDeviceChannels));
        }


        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
        public ActionResult HomematicChannelsIgnoredByRule([FromBody] EncryptedTransferObject transferObject)
        {
            Logger.LogInformation("HomematicChannelsIgnoredByRule requested. Returning channels from cache");

            // Negated test of the filter in HomematicChannelsNotSupported: every reason other than
            // DeviceTypeNotSupported counts as ignored by rule.
            List<IgnoredDeviceChannel> ignoredDeviceChannels = IgnoredDeviceChannel.OfGateway(Gateway).Where(idc => !(idc.IgnoreReasonValue == IgnoredDeviceChannelReason.DeviceTypeNotSupported)).ToList();

            EncryptModelResult();

            return Content(AlexaConnectedHomeResult.GetHomematicChannelsIgnoredByRuleConfirmation(ignoredDeviceChannels));
        }


        /// <summary>
        /// Answers a discovery directive. It reuses the cached DiscoveredDevices unless a forced
        /// discovery is requested or the cache is empty, then computes the exposable endpoints for
        /// the requested scopes and starts exposing them in the background.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(DeviceDiscoveryRequestModel), RequestGatewayMode.Required)]
        public async Task<IActionResult> DiscoverDevices([FromBody] EncryptedTransferObject transferObject)
        {
            DeviceDiscoveryRequestModel model = GetModel<DeviceDiscoveryRequestModel>();

            // Requests without an ApiVersion are treated as payload version "2"; the same default
            // is used for PayloadVersion in DeviceControl.
            if (string.IsNullOrEmpty(model.ApiVersion))
            {
                model.ApiVersion = "2";
            }

            // Discovery targets no single endpoint, so SmartHomeRequestEndpoint stays null in the
            // values used for error responses.
            AlexaRequestValues values = new() { PayloadVersion = model.ApiVersion, AlexaDirectiveHeader = model.DirectiveHeader, SmartHomeRequestEndpoint = null };

            // Only the literal mode "ForceRealDiscovery" (any casing) forces discovery; null,
            // empty or any other mode string counts as cache mode.
            bool force = !string.IsNullOrEmpty(model.DiscoveryMode) && model.DiscoveryMode.Equals("ForceRealDiscovery", StringComparison.OrdinalIgnoreCase);

            Logger.LogInformation("DeviceDiscovery requested. Mode: '{ModelDiscoveryMode}' | ApiVersion:{ModelApiVersion}", model.DiscoveryMode, model.ApiVersion);

            if (!force)
            {
                Logger.LogInformation("Trying to return devices from cache");
            }

            // Stays null when the cache is used, which later suppresses the client log entry at
            // the end of this method.
            IGaldaRelClientLogger? clientLogger = null;

            // A real discovery runs if it is forced or the cache is null or empty. For example, a
            // mode of "Cache" with an empty cache still triggers discovery, but only the forced
            // case sends the DeviceDiscoveryRunning status notification.
            if (force || Gateway.DiscoveredDevices == null || !Gateway.DiscoveredDevices.Any())
            {
                if (force)
                {
                    Router.NotifyHomematicState(Gateway.ClientConfiguration.Username, HomematicStatusEnum.DeviceDiscoveryRunning);

                    Logger.LogInformation("Real DeviceDiscovery requested. Triggering DeviceDiscovery");
                }
                else
                {
                    Logger.LogWarning("DiscoveredDevices is null or empty. Triggering DeviceDiscovery");
                }

                clientLogger = ClientLog.CreateClientLogger(Gateway.ClientConfiguration.Username, LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery);

                // A forced run passes useFileCache false; a cache-miss run passes null and leaves
                // the file-cache decision to the gateway.
                var discoverDevicesResult = await Gateway.DiscoverDevices(clientLogger, useFileCache: force ? false : null);


                // Any stream state other than Success ends the request. With ReturnUserError set,
                // the caller gets a German message pointing to the central unit's security
                // settings together with the API error text and state; otherwise it gets a generic
                // driver error.
                if (discoverDevicesResult.StreamState != ConnectedDevices.Configuration.Enumerations.DeviceConfigStreamStateEnum.Success)
                {
                    if (model.ReturnUserError)
                    {
                        return BadRequest($"Bitte überprüfen Sie die Sicherheitseinstellungen der Homematic-Zentrale. Hinweise in den Anleitungen unter ANLEITUNGEN --> HOMEMATIC. Fehlermeldung: {discoverDevicesResult.ApiStateErrorMessage} XmlApi: {discoverDevicesResult.ApiState}");
                    }

                    return Content(AlexaConnectedHomeResult.DriverInternalError(values));
                }

                // Checked again after a successful run because discovery can succeed and still
                // find no devices.
                if (Gateway.DiscoveredDevices == null || !Gateway.DiscoveredDevices.Any())
                {
                    if (model.ReturnUserError)
                    {
                        return BadRequest($"Es konnten keine Geräte erkannt werden.");
                    }

                    return Content(AlexaConnectedHomeResult.DriverInternalError(values));
                }
            }

            // The default marks an inconsistent request: it is kept when exactly one of
            // ScopeUsername and Scopes is set. Both empty yields "" (no scope filter), both set
            // yields model.Scopes. For example, ScopeUsername "x" with empty Scopes stays
            // "INVALID_SCOPE".
            string scopes = "INVALID_SCOPE";
            if (string.IsNullOrEmpty(model.ScopeUsername) && string.IsNullOrEmpty(model.Scopes))
            {
                scopes = "";
            }
            else if (!string.IsNullOrEmpty(model.ScopeUsername) && !string.IsNullOrEmpty(model.Scopes))
            {
                scopes = model.Scopes;
            }

            // Only the status and the device list are used; the other two out values are
            // discarded. The single scope string is wrapped in an array.
            Gateway.GetEndpointsToExpose(null, out ExposeDevicesStatus status, out _, out _, out List<AlexaSmartHomeDevice> devices, new[] { scopes });

            // Any status other than OK turns into an empty device list rather than an error, so
            // the confirmation is still sent, just with no devices.
            if (status != ExposeDevicesStatus.OK)
            {
                devices = new List<AlexaSmartHomeDevice>();
            }

            EncryptModelResult();

            // The confirmation carries at most the first 20 devices. For example, 35 exposable
            // devices yield a confirmation with 20.
            string cResult = AlexaConnectedHomeResult.DeviceDiscoveryConfirmation(devices.Take(20).ToList(), model, Logger);

            // Receives the same scope array as the endpoint calculation above, plus the event
            // source description and a 60 second TimeSpan.
            await Gateway.ExposeDevicesInBackgroundAsync(model.EventSourceDescription, model.ScopeUsername, TimeSpan.FromSeconds(60), new[] { scopes });

            // Logs only when discovery actually ran in this request, because clientLogger is set
            // only in that branch. A null result is logged as an empty string.
            clientLogger?.Log(LogEntryActionTypeEnum.DeviceDiscovery, cResult ?? "");

            return Content(cResult);
        }


        /// <summary>
        /// Dispatches on ConfigurationAction by case-insensitive comparison against three known
        /// commands; any other value gets the invalid-command response.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(ConfigurationActionRequestModel), RequestGatewayMode.Required)]
        public async Task<IActionResult> ConfigurationControl([FromBody] EncryptedTransferObject transferObject)
        {
            ConfigurationActionRequestModel model = GetModel<ConfigurationActionRequestModel>();

            if (model.ConfigurationAction.Equals("TerminateApplication", StringComparison.OrdinalIgnoreCase))
            {
                return ConfigurationControl_Terminate(model);
            }

            if (model.ConfigurationAction.Equals("UpdateConfig", StringComparison.OrdinalIgnoreCase))
            {
                return await ConfigurationControl_UpdateConfig(model);
            }

            if (model.ConfigurationAction.Equals("GetCurrentConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                return ConfigurationControl_GetConfig();
            }

            return ConfigurationControl_InvalidCommand();
        }

        /// <summary>
        /// Carries no encrypted-transfer filter: it takes a plain model, resolves the gateway
        /// itself through the Router by AccountName, validates the target device, and hands the
        /// actual state query to a background queue.
        /// </summary>
        [HttpPost]
        public IActionResult QueryStateRequest([FromBody] QueryStateRequestModel model)
        {
            ContextLogger.SetContext("QueryStateRequest");

            if (string.IsNullOrEmpty(model.AccountName) || string.IsNullOrEmpty(model.ApplianceId))
            {
                ContextLogger.LogWarning($"Model, AccountName or ApplianceId not set");
                return BadRequest("Invalid parameters");
            }

            // The resolved gateway is stored on the model so the validation steps below can reach
            // it.
            model.Gateway = Router.GetGateway(model.AccountName);

            if (model.Gateway == null)
            {
                ContextLogger.LogWarning($"Gateway not connected or not initialized");
                return BadRequest($"Gateway not connected or not initialized");
            }

            if (model.Gateway.ClientConfiguration.DebugSettings.EnabledFor(model.ApplianceId))
            {
                ContextLogger.LogDebug($"QueryState requested. DeviceId: '{model.ApplianceId}'@'{model.AccountName}'");
            }
            else
            {
                ContextLogger.LogTrace($"QueryState requested. DeviceId: '{model.ApplianceId}'@'{model.AccountName}'");
            }

            if(model.Gateway == null)
            {
                ContextLogger.LogWarning($"Gateway of account not found");
                return BadRequest($"Gateway not found");
            }

            // State can only be queried against the discovery cache. An empty cache is rejected
            // instead of triggering discovery as DiscoverDevices does.
            if(model.Gateway.DiscoveredDevices == null || !model.Gateway.DiscoveredDevices.Any())
            {
                ContextLogger.LogWarning($"Devices of account are not discovered yet");
                return BadRequest($"Devices not discovered yet");
            }

            // Only devices flagged ExposeToAlexa are considered, and ApplianceId is matched
            // case-insensitively with the first match winning.
            model.SmartHomeDevice = model.Gateway.DiscoveredDevices.Where(d => d.ExposeToAlexa).FirstOrDefault(d => d.ApplianceId.Equals(model.ApplianceId, StringComparison.OrdinalIgnoreCase));

            if (model.SmartHomeDevice == null)
            {
                ContextLogger.LogWarning($"Device with applicance id '{model.ApplianceId}' not found");
                return BadRequest($"No such device. ApplianceId: '{model.ApplianceId}'");
            }

            // A separate model is built for the queued work and keeps only the identifiers,
            // correlation token, gateway and device that the handler needs.
            var bqModel = new QueryStateRequestModel
            {
                AccountName = model.AccountName,
                ConnectedAccountId = model.ConnectedAccountId,
                ApplianceId = model.ApplianceId,
                CorrellationToken = model.CorrellationToken,
                Gateway = Router.GetGateway(model.AccountName),
                SmartHomeDevice = model.Gateway.DiscoveredDevices.Where(d => d.ExposeToAlexa).FirstOrDefault(d => d.ApplianceId.Equals(model.ApplianceId, StringComparison.OrdinalIgnoreCase))

            };

            // The factory comes from the request's service provider; Create().Prepare binds the
            // new handler to the copied model before it is queued.
            var handlerFactory = ServiceProvider.GetRequiredService<IHomematicQueryStateHandlerFactory>();
            var stateHandler = handlerFactory.Create().Prepare(bqModel);

            // The handler runs later on the background queue, so the 200 returned below confirms
            // only that the query was accepted, not its result.
            BackgroundQueue.Enqueue(async _ => await stateHandler.HandleQueryStateRequestAsync());

            return Ok();
        }


        /// <summary>
        /// Executes one action on one device. Every exit, including early returns and exceptions,
        /// passes through the finally block, which finalizes and logs the timing metrics started
        /// here.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(DeviceActionRequestModel), RequestGatewayMode.Required)]
        public async Task<IActionResult> DeviceControl([FromBody] EncryptedTransferObject transferObject)
        {
            // Each request gets a fresh GUID as its metric id. Each AddMetric call below records a
            // named step.
            GaldaRel.HttpFilter.HandleLambdaMetric metric = GaldaRel.HttpFilter.HandleLambdaMetric.StartMetric(Guid.NewGuid().ToString(), true);
            try
            {

                DeviceActionRequestModel model = GetModel<DeviceActionRequestModel>();
                metric.AddMetric("Get model", true);

                Logger.LogInformation("DeviceControl requested. DeviceId: '{ModelApplianceIdd}', Instance: '{Instance}', Action: '{ModelAction}', '{ParameterModelParametermeter}'", model.ApplianceId, model.Instance, model.Action, model.Parameter);

                AlexaRequestValues values = new() { PayloadVersion = string.IsNullOrEmpty(model.PayloadVersion) ? "2" : model.PayloadVersion, AlexaDirectiveHeader = model.DirectiveHeader, SmartHomeRequestEndpoint = model.Endpoint };

                AlexaSmartHomeDevice? device = GetRequestedDevice(model);
                metric.AddMetric("Get device", true);

                if (device == null)
                {
                    Logger.LogError("No such device. ApplianceId: '{ModelApplianceIdd}'", model.ApplianceId);
                    EncryptModelResult();
                    return Content(AlexaConnectedHomeResult.NoSuchTargetError(values));
                }

                // The action name is parsed case-insensitively into the enum. An unknown name is
                // answered with a driver error rather than a no-such-target error.
                if (!Enum.TryParse<HomematicDeviceActionRequestEnum>(model.Action, true, out HomematicDeviceActionRequestEnum deviceAction))
                {
                    Logger.LogError("No such DeviceAction: '{ModelAction}'", model.Action);
                    EncryptModelResult();
                    return Content(AlexaConnectedHomeResult.DriverInternalError(values));
                }

                // A null or empty Parameter becomes a one-element array whose only element is
                // null, so OperateSingle always receives at least one slot. For example, Parameter
                // = [] becomes [null].
                object[] parameter = model.Parameter == null || model.Parameter.Length == 0 ? new object[1] : model.Parameter;

                string result;
                try
                {

                    // Scopes sent with the request take precedence; without them the gateway's
                    // configured master user scope is used.
                    var masterScope = string.IsNullOrEmpty(model.Scopes) ? Gateway.ClientConfiguration.MasterUserScope : model.Scopes;
                    var noScopes = string.IsNullOrEmpty(model.Scopes);
                    // Channels without a scope are included only when the request names no scopes
                    // and the configuration allows it. Any explicit Scopes value turns this off
                    // regardless of configuration.
                    var includeChannelsWithoutScope =
                        noScopes && Gateway.ClientConfiguration.IncludeChannelsWithoutScope;
                    var controlVariablesOptions = Gateway.ClientConfiguration.ConfigurationControlVariablesOptions;

                    // SimulateOnly and Instance are passed through unchanged; the returned string
                    // is sent back as the response content as-is.
                    result = await device.OperateSingle(ClientLog, HttpClientFactory,  Gateway,  deviceAction, model.Instance, model.SimulateOnly, masterScope, includeChannelsWithoutScope, controlVariablesOptions, values, parameter);
                    metric.AddMetric("Operate", true);

                }
                catch (Exception e)
                {
                    LogCurrentRequestAsError($"ATTENTION: Device operation failed... " + e.Message + "/" + e.StackTrace, "Exception occured in /HomematicController/DeviceControl");
                    EncryptModelResult();

                    return Content(AlexaConnectedHomeResult.DriverInternalError(values));
                }

                EncryptModelResult();
                return Content(result);
            }
            finally{
               metric.FinalizeMetrics();
               metric.LogMetrics(Logger); 
            }
        }
    
    }
}
