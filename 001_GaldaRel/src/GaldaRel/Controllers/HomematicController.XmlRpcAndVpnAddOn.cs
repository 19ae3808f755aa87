/*
 * Serves four groups of endpoints on the partial controller. One exports the gateway's client
 * configuration as compact JSON, and one receives XML-RPC events. Two let local callers queue a
 * client refresh, and the rest build or report on a VPN add-on package for a user. XML-RPC bodies
 * are parsed here but handled later: the parsed document goes onto XmlRpcEventQueue, and each
 * return path of that endpoint sends the same empty methodResponse. The VPN endpoints get their
 * request model through GetModel, as typed by their filter attribute, and answer through
 * EncryptedContent. The package builders first obtain a client certificate and then hand it to
 * IVpnAddOnManager to build a tar.gz.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GaldaRel;
using GaldaRel.Controllers.Base;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.HostedService.Enums;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.HttpFilter;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.Controller;
using GaldaRel.XmlRpc;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.IO;
using System.Text;
using DALDANEX.Encryption;
using GaldaRel.VpnAddOn;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;
using DALDANEX.TarManager;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Controllers
{
    /// <summary>
    /// Controller for specific Api endpoints and other homematic specific purposes
    /// </summary>
    public partial class HomematicController : BaseController
    {
        #region ConfigurationControl

        /// <summary>
        /// Projects the client configuration into an anonymous object and serialises it. Enums are
        /// sent as their names, string collections go through AggregateWithSeperator with a comma,
        /// and nested collections become lists of projected items.
        /// </summary>
        private IActionResult ConfigurationControl_GetConfig()
        {
            // Read once so that every projection below works from the same configuration instance.
            var clientConfig = Gateway.ClientConfiguration;

            // The member names here become the JSON keys, so renaming one changes the output that
            // callers parse. Several keys differ from their source property, such as
            // ReversePattern taken from ReversalPattern, or ValueName taken from the dictionary
            // key of HomematicTrades.
            var alexaObject = new
            {
                HeaterConfiguration = new
                {
                    ChangeTemperatureMode = clientConfig.HeaterConfiguration.ChangeTemperatureMode.ToString(),
                    BoostingUtternace = clientConfig.HeaterConfiguration.BoostingUtterance,
                    BoostingUtterancePattern = clientConfig.HeaterConfiguration.BoostingUtterancePattern,
                    BoostingDescriptionPattern = clientConfig.HeaterConfiguration.BoostingDescriptionPattern,
                    AddBoostingForHeaters = clientConfig.HeaterConfiguration.AddBoostingForHeaters
                },
                DeviceDiscoveryConfiguration = new
                {
                    DeviceDiscovery = clientConfig.DeviceDiscoveryUtterance,
                    DeviceManufacurerPrefix = clientConfig.DeviceManufacturerPrefix,
                    DeviceDiscoveryDescription = clientConfig.DeviceDiscoveryDescription,
                    UseFileCache = clientConfig.UseFileCache,
                    IncludeWallswitches = clientConfig.IncludeWallswitches,
                    CcuAuthUser = clientConfig.CcuAuthUser,
                    CcuAuthPassword = clientConfig.CcuAuthPassword,
                    XmlApiAuthorization = clientConfig.XmlApiAuthorization,
                    UseXmlApiOnly = clientConfig.UseXmlApiOnly
                },
                ConfigurationProgramsChanges = clientConfig.ConfigurationPrograms
                .Select(cp => new { AlexaName = cp.AlexaName, HomematicName = cp.HomematicName, Description = cp.Description, Scopes = cp.Scopes.AggregateWithSeperator(",") }).ToList(),
                CustomCommandSequences = clientConfig.CustomCommandSequences
                .Select(ccs => new { RegionName = ccs.RegionName, HomematicDeviceNames = ccs.HomematicDeviceNames.AggregateWithSeperator(","), OriginalCommand = ccs.OriginalCommand, OriginalCommandParameter = ccs.OriginalCommandParameter, Transformations = ccs.Transformations.Select(tf => new { Command = tf.Command, CommandParameter = tf.CommandParameter }).ToList() }).ToList(),
                HomematicTrades = clientConfig.HomematicTrades.Select(t => new { ValueName = t.Key.ToString(), ValueArrtibute = t.Value }).ToList(),
                IgnoreChannelPatterns = clientConfig.IgnoreChannelPatterns.Select(icp => new { Description = icp.Description, Pattern = icp.Pattern }).ToList(),
                NameReversals = clientConfig.NameReversals.Select(nr => new { NameReversalName = nr.NameReversalName, Names = nr.Names.AggregateWithSeperator(","), ReversePattern = nr.ReversalPattern, Reversal = nr.Reversal, ReversalOnly = nr.ReversalOnly, UseRealRoomName = nr.UseRealRoomName }).ToList(),
                ProblemWords = clientConfig.ProblemWords.Select(pw => new { ProblemWord = pw.ProblemWord, Rreplacement = pw.Replacement }).ToList(),
                RemoteControlDevices = new { IncludeDevices = clientConfig.RemoteControlConfig.IncludeDevices, ExcludeRooms = clientConfig.RemoteControlConfig.ExcludeRooms.AggregateWithSeperator(","), TurnOnDatapointType = clientConfig.RemoteControlConfig.TurnOnDatapointType.ToString(), TurnOffDatapointType = clientConfig.RemoteControlConfig.TurnOffDatapointType.ToString() },
                RoomThermostateHandling = new { RoomThermostateUsage = clientConfig.RoomThermostateHandling.RoomThermostateUsage.ToString(), NamePattern = clientConfig.RoomThermostateHandling.NamePattern, ReversePattern = clientConfig.RoomThermostateHandling.ReversePattern, RoomsWithMoreThanOneWord = clientConfig.RoomThermostateHandling.RoomsWithMoreThanOneWord.AggregateWithSeperator(","), RemoveNormalThermostates = clientConfig.RoomThermostateHandling.RemoveNormalThermostates, UseRealRoomName = clientConfig.RoomThermostateHandling.UseRealRoomName },
                SpecialRoomDeviceConfigurations = clientConfig.SpecialRoomDeviceConfiguration.Select(dg => new { Name = dg.Name, Trade = dg.Trade, DescriptionPattern = dg.DescriptionPattern, SpecialRoomsOnlyPattern = dg.SpecialRoomsOnlyPattern }).ToList(),
                WherePrefixes = clientConfig.WherePrefixes.Select(rp => new { Prefix = rp.Prefix, RoomNames = rp.RoomNames.AggregateWithSeperator(",") }).ToList(),
                MasterUserScopeOption = new
                {
                    MasterUserScope = clientConfig.MasterUserScope,
                    IncludeChannelsWithoutScope = clientConfig.IncludeChannelsWithoutScope
                },

                HomematicHostnameOption = new
                {
                    HomematicHostname = clientConfig.HomematicHostname
                },

                ConfigurationCustomChannelOptions = clientConfig.ConfigurationCustomChannelOptions
                .Select(ccc => new { IseId = ccc.IseId, CustomChannelName = ccc.CustomChannelName, IgnoreChannel = ccc.IgnoreChannel }).ToList(),
                ConfigurationQueryVariableOptions = clientConfig.ConfigurationQueryVariablesOptions
                .Select(cqv => new { IseId = cqv.IseId, Variablename = cqv.Variablename, Alexaname = cqv.Alexaname, Scope = cqv.Scope, Activated = cqv.Activated, SpeechData = cqv.SpeechData }).ToList(),
                ConfigurationControlVariableOptions = clientConfig.ConfigurationControlVariablesOptions
                .Select(cqv => new { IseId = cqv.IseId, Variablename = cqv.Variablename, Alexaname = cqv.Alexaname, Scope = cqv.Scope, Activated = cqv.Activated, CommandRequest = cqv.CommandRequest, CommandRequestParameter = cqv.CommandRequestParameter, CommandRequestParameterModifier = cqv.CommandRequestParameterModifier, SetValueExpression = cqv.SetValueExpression, Sequence = cqv.Sequence }).ToList(),
                VirtualEntertainmentDevices = clientConfig.VirtualEntertainmentDevices
                .Select(ved => new
                {
                    FriendlyName = ved.FriendlyName,
                    ApplianceCategory = ved.ApplianceCategory,
                    DeviceAddress = ved.DeviceAddress,
                    DevicePassword = ved.DevicePassword,
                    DevicePort = ved.DevicePort,
                    DeviceUsername = ved.DeviceUsername,
                    DisplayCategory = ved.DisplayCategory,
                    Scope = ved.Scope,
                    VirtualEntertainmentDeviceType = ved.VirtualEntertainmentDeviceType,
                    VirtualIseId = ved.VirtualIseId
                })
                .ToList(),

                IftttApiKeyOptions = clientConfig.ConfigurationIftttApiKeysOptions,
                SmsRecipientsOptions = clientConfig.ConfigurationSmsRecipientsOptions,
                PushoverApiKeysOptions = clientConfig.ConfigurationPushoverApiKeysOptions,
                HomematicEventsOptions = clientConfig.ConfigurationHomematicEventsOptions,
                IftttEventsOptions = clientConfig.ConfigurationIftttEventsOptions,
                PushoverEventsOptions = clientConfig.ConfigurationPushoverEventsOptions,
                SmsEventsOptions = clientConfig.ConfigurationSmsEventsOptions,

                EntertainmentChannels = clientConfig.EntertainmentChannels
                .Select(c => new
                {
                    ChannelId = c.ChannelId,
                    ChannelLabel = c.ChannelLabel,
                    ChannelName = c.ChannelName,
                    DeviceName = c.DeviceName,
                    GroupId = c.GroupId,
                    GroupName = c.GroupName,
                    CustomChannelName = c.CustomChannelName,
                    DeviceIseId = c.DeviceIseId
                })
                .ToList(),
            };

            // Called before the content is produced, as in ConfigurationControl_InvalidCommand, so
            // both configuration responses pass through the same step.
            EncryptModelResult();

            // Formatting.None gives compact JSON with no indentation or line breaks.
            return Content(JsonConvert.SerializeObject(alexaObject, Formatting.None));

        }

        /// <summary>
        /// Answer for an unrecognised configuration action. Content() leaves the default status in
        /// place, so the caller gets HTTP 200 with a JSON status message rather than an error code.
        /// </summary>
        private IActionResult ConfigurationControl_InvalidCommand()
        {
            EncryptModelResult();

            return Content(JsonConvert.SerializeObject(new { Status = "Invalid ConfigurationAction submitted", }, Formatting.None));

        }
        #endregion

        #region XmlRpc

        /// <summary>
        ///  An Api generic Endpoint for all incomming xml rpc related requests
        /// </summary>
        /// <param name="interfaceType">The usec bidcos interface for the received event</param>
        /// <returns>Returns the response result for the requesting homematic component</returns>
        [HttpPost("Homematic/XmlRpc/{interfaceType}")]
        public async Task<IActionResult> XmlRpc(string interfaceType)
        {
            // Parsing ignores case, so any casing of a member name matches. A failed parse is
            // rejected, and so is a successful parse to Unknown.
            if (!Enum.TryParse<BidCosInterface>(interfaceType, true, out BidCosInterface rpcInterface) || rpcInterface == BidCosInterface.Unknown)
            {
                Logger.LogError("Received invalid rpc event for interface of type '{Interface}'", rpcInterface);
                // Even a rejected interface gets HTTP 200 and a well-formed empty XML-RPC
                // methodResponse, so the sending component sees an ordinary answer while the event
                // is dropped.
                return new ContentResult { ContentType = "text/xml", StatusCode = 200, Content = "<?xml version=\"1.0\"?><methodResponse><params><param><value></value></param></params></methodResponse>" };
            }

            XDocument document;
            // The body is read as UTF-8. By default, disposing a StreamReader also disposes the
            // stream beneath it, here the request body.
            using (var xmlStremReader = new StreamReader(Request.Body, Encoding.UTF8))
            {
                try
                {
                    // Passing the default token means a request abort does not cancel the load.
                    document = await XDocument.LoadAsync(xmlStremReader, LoadOptions.None, default(System.Threading.CancellationToken));
                }
                catch (Exception)
                {
                    // Malformed XML is answered with the same empty response. Nothing is queued
                    // and no log entry is written on this path.
                    return new ContentResult { ContentType = "text/xml", StatusCode = 200, Content = "<?xml version=\"1.0\"?><methodResponse><params><param><value></value></param></params></methodResponse>" };
                }
            }

            // Only the parsed document, the interface and a UTC timestamp are queued, and
            // processing happens in the queue's consumer, so this reply does not wait for event
            // handling. R1_ReceivedAt is stamped after parsing, not when the request arrived.
            await XmlRpcEventQueue.EnqueueAsync(new EnqueuedRpcEventDocument()
            {
                Document = document,
                InterfaceType = rpcInterface,
                R1_ReceivedAt = DateTime.UtcNow
            });

            // Same reply as the failure paths, so the caller cannot tell an accepted event from a
            // dropped one.
            return new ContentResult { ContentType = "text/xml", StatusCode = 200, Content = "<?xml version=\"1.0\"?><methodResponse><params><param><value></value></param></params></methodResponse>" };
        }
        #endregion //XmlRpc

        #region ClientReconnect
        /// <summary>
        /// Enables to trigger a update of the available clients, when clients are removed, new clients added or a client is not reachable
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [RequireHttps]
        public ActionResult UpdateClients()
        {
            // With no router there is nothing to refresh, so the endpoint answers 404 before it
            // checks the caller.
            if (Router == null)
            {
                return NotFound();
            }

            // Only requests that Request.IsLocal accepts against the router's configured server
            // source address may trigger a refresh. All others get 401.
            if (!Request.IsLocal(Router.RouterConfiguration.OpenVpnServerSourceAddress))
            {
                return Unauthorized();
            }

            // The command is only enqueued, and the refresh runs when the queue's consumer takes
            // it, so Ok means "queued", not "done".
            ClientActionCommandQueue.Enqueue(ClientConnectionCommand.TriggerRegularClient);

            return Ok();
        }

        /// <summary>
        /// Enables to trigger a update of the available clients, when clients are removed, new clients added or a client is not reachable
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [RequireHttps]
        public ActionResult UpdateOpenVpnClients()
        {
            // The same router and locality guards as UpdateClients. The two endpoints differ only
            // in which command they enqueue.
            if (Router == null)
            {
                return NotFound();
            }

            if (!Request.IsLocal(Router.RouterConfiguration.OpenVpnServerSourceAddress))
            {
                return Unauthorized();
            }

            // Queues the VPN-client trigger instead of the regular client trigger.
            ClientActionCommandQueue.Enqueue(ClientConnectionCommand.TriggerOpenVpnClient);

            return Ok();
        }
        #endregion

        #region Vpn
        /// <summary>
        /// Returns the version of the vpn add on package that should be created
        /// </summary>
        /// <param name="transferObject"></param>
        /// <returns></returns>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnCreateClientPackageRequestModel), RequestGatewayMode.NotNeeded)]
        public async Task<IActionResult> VpnGetVersionInfo([FromBody] DALDANEX.Encryption.EncryptedTransferObject transferObject)
        {
            // The model comes from GetModel, typed as the filter attribute declares. The
            // transferObject parameter is not read directly in this method.
            var model = GetModel<VpnCreateClientPackageRequestModel>();

            // Resolved from the service provider on each call. GetRequiredService throws if no
            // IVpnAddOnManager is registered.
            var smartLinkAddOnManager = ServiceProvider.GetRequiredService<IVpnAddOnManager>();

            var version = await smartLinkAddOnManager.GetVpnAddOnVersionAsync();

            // Built from the username and the add-on version. For user "user1" and version "1.2"
            // the name ends in "user1-1.2.tar.gz".
            var packageName = $"hconnectvpn_addon_{model.Username}-{version}.tar.gz";

            // Two report lines whose labels are padded to the same width, so the values line up.
            // Nothing is created here; the method only reports the name and version.
            var currentVersionInfo = $"Packagename        : {packageName}{Environment.NewLine}" +
                                     $"Packageversion     : {version}{Environment.NewLine}";

            // Always reports exit code 0 with empty stderr and no package attached.
            return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(0)
                                                                    .WithStdError(string.Empty)
                                                                    .WithStdOutput(currentVersionInfo));
        }


        /// <summary>
        /// Creates the actualized version of the vpn add on package
        /// </summary>
        /// <param name="transferObject"></param>
        /// <returns>Whether the execution was successfull or not</returns>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnCreateClientPackageRequestModel), RequestGatewayMode.NotNeeded)]
        public async Task<IActionResult> VpnUpdateClientPackage([FromBody] DALDANEX.Encryption.EncryptedTransferObject transferObject)
        {
            // Unlike VpnCreateClientPackage, this method generates no new certificate. It
            // retrieves the user's existing one and rebuilds the package from it.
            var model = GetModel<VpnCreateClientPackageRequestModel>();

            // If retrieval fails, its exit code and both outputs are relayed and no package is
            // built.
            var certResult = await RetrieveClientCertificateAsync(model.Username);
            if (!certResult.Success)
            {
                return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(certResult.ExitCode)
                                                                        .WithStdOutput(certResult.StandardOutput)
                                                                        .WithStdError(certResult.ErrorOutput));
            }

            var smartLinkAddOnManager = ServiceProvider.GetRequiredService<IVpnAddOnManager>();

            // The retrieved certificate is combined with the user's GUID and cloud server to build
            // the tar archive.
            ITarManager tarManager = await smartLinkAddOnManager.CreateVpnAddOnAsync(model.UserGuid, model.CloudServer, certResult.Result);

            // The version is taken from the built archive, so the file name matches the package
            // actually returned.
            var packageName = $"hconnectvpn_addon_{model.Username}-{tarManager.Version}.tar.gz";

            // Success carries the retrieval's outputs plus the package name, its encoded content
            // and its version.
            return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(0)
                                                                    .WithStdError(certResult.ErrorOutput)
                                                                    .WithStdOutput(certResult.StandardOutput)
                                                                    .WithClientPackage(packageName, tarManager.GetEncodedStreamContent(), tarManager.Version));
        }

        /// <summary>
        /// Runs a connectivity check for the named user's VPN client and returns the result
        /// encrypted. Its filter uses RequestGatewayMode.OnDemand, where the package endpoints use
        /// NotNeeded.
        /// </summary>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnClientConnectivityRequestModel), RequestGatewayMode.OnDemand)]
        public async Task<IActionResult> ClientConnectivityTest([FromBody] DALDANEX.Encryption.EncryptedTransferObject transferObject)
        {
            var model = GetModel<VpnClientConnectivityRequestModel>();

            // The result of VpnClientConnectivityTest is passed back unchanged.
            var clientState = await VpnClientConnectivityTest(model.Username);

            return EncryptedContent(clientState);
        }

        /// <summary>
        /// Creates a client package for a certain vpn user
        /// </summary>
        /// <param name="transferObject"></param>
        /// <returns></returns>
        [HttpPost]
        [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnCreateClientPackageRequestModel), RequestGatewayMode.NotNeeded)]
        public async Task<IActionResult> VpnCreateClientPackage([FromBody] DALDANEX.Encryption.EncryptedTransferObject transferObject)
        {
            // Generation, retrieval and packaging run in that order, and a failure at any step
            // returns at once, so the later steps do not run.
            var model = GetModel<VpnCreateClientPackageRequestModel>();

            // The certificate's subject details all come from the request model: username, email
            // address, city, state, country, organization and unit.
            var generateResult = await GenerateClientCertificateAsync(model.Username, model.EmailAddress, model.City, model.State, model.Country,
                                                                            model.Organization, model.OrganisationUnit);
            // A generation failure returns its exit code, both outputs and its Failure value, and
            // no retrieval is attempted.
            if (!generateResult.Success)
            {
                return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(generateResult.ExitCode)
                                                                        .WithStdOutput(generateResult.StandardOutput)
                                                                        .WithStdError(generateResult.ErrorOutput)
                                                                        .WithFailure(generateResult.Failure));

            }

            // Retrieval follows generation so that the freshly generated certificate is the one
            // packaged.
            var certResult = await RetrieveClientCertificateAsync(model.Username);
            if (!certResult.Success)
            {
                return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(certResult.ExitCode)
                                                                        .WithStdOutput(certResult.StandardOutput)
                                                                        .WithStdError(certResult.ErrorOutput)
                                                                        .WithFailure(certResult.Failure));
            }

            // Resolved per call, as in the other VPN endpoints, and throws if the manager is not
            // registered.
            var smartLinkAddOnManager = ServiceProvider.GetRequiredService<IVpnAddOnManager>();

            // Builds the archive from the user's GUID, cloud server and the retrieved certificate.
            ITarManager tarManager = await smartLinkAddOnManager.CreateVpnAddOnAsync(model.UserGuid, model.CloudServer, certResult.Result);

            var packageName = $"hconnectvpn_addon_{model.Username}-{tarManager.Version}.tar.gz";

            // Outputs from both steps are joined with a label for each, separated by a newline.
            // For example, stderr reads "Generate: <generation stderr>", then a new line, then
            // "Cert: <retrieval stderr>".
            return EncryptedContent(VpnClientRequestResultModel<VpnCreateClientPackageResultModel>.ForExitCode(0)
                                                                    .WithStdError($"Generate: {generateResult.ErrorOutput}{Environment.NewLine}Cert: {certResult.ErrorOutput}")
                                                                    .WithStdOutput($"Generate: {generateResult.StandardOutput}{Environment.NewLine}Cert: {certResult.StandardOutput}")
                                                                    .WithClientPackage(packageName, tarManager.GetEncodedStreamContent(), tarManager.Version));
        }
        #endregion //Vpn
    }
}
