/*
 * Serves encrypted HTTP actions for OpenVPN client certificates, per-user remote proxies and lists
 * of smart-home objects. For each action, the HConnectServiceFilter attribute names a request
 * model type, and the action reads that same type through GetModel. OpenVPN and proxy changes run
 * named remote processes through the SecureShellManager builder, passing the HTTP trace identifier
 * as correlation information, and return their exit code and console output. The list actions
 * fetch programs, rooms, variables, channels and devices from Gateway and format them with
 * AlexaConnectedHomeResult. Actions that serialize their own JSON call EncryptModelResult before
 * returning Content, while the OpenVPN actions return through EncryptedContent.
 */
#pragma warning disable S3358

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GaldaRel.Controllers.Base;
using GaldaRel.HttpFilter;
using GaldaRel.Models;
using GaldaRel.Models.Controller;
using DALDANEX.Encryption;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using DALDANEX.SecureShell.Classes;
using DALDANEX.SecureShell.Extensions;
using DALDANEX.TarManager;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Entities;

namespace GaldaRel.Controllers
{
	public partial class HomematicController : BaseController
	{
		#region OpenVpn

		/// <summary>
		/// Create client connectivity settings for OpenVpn.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnClientRequestModel), RequestGatewayMode.NotNeeded)]
		public async Task<IActionResult> CreateOpenVpnConnectSettings([FromBody] EncryptedTransferObject transferObject)
		{
			// Reads the body as VpnClientRequestModel, the same type the filter attribute declares
			// for this action.
			VpnClientRequestModel requestModel = GetModel<VpnClientRequestModel>();

			// Builds the client certificate from the subject fields in the request. This must
			// finish before the retrieval below, which fetches the certificate for the same
			// Username.
			var generateResult = await GenerateOpenVpnConnectCertificateAsync(
				requestModel.Username,
				requestModel.EmailAddress,
				requestModel.City,
				requestModel.State,
				requestModel.Country,
				requestModel.Organization,
				requestModel.OrganisationUnit);
			// On a failed generation the action returns at once with that step's exit code, output
			// and failure, so retrieval is never attempted.
			if (!generateResult.Success)
				return EncryptedContent(VpnClientRequestResultModel<VpnCreateOpenVpnConnectSettingsResultModel>.ForExitCode(generateResult.ExitCode)
					.WithStdOutput(generateResult.StandardOutput)
					.WithStdError(generateResult.ErrorOutput)
					.WithFailure(generateResult.Failure));

			// Second step. When it succeeds, its Result becomes the OpenVPN settings sent to the
			// client.
			var certResult = await RetrieveOpenVpnConnectCertificateAsync(requestModel.Username);
			if (!certResult.Success)
				return EncryptedContent(VpnClientRequestResultModel<VpnCreateOpenVpnConnectSettingsResultModel>.ForExitCode(certResult.ExitCode)
					.WithStdOutput(certResult.StandardOutput)
					.WithStdError(certResult.ErrorOutput)
					.WithFailure(certResult.Failure));

			// The success reply always carries exit code 0 and joins both steps' output on two
			// lines. For example, "ok1" and "ok2" become "Generate: ok1", a newline, then "Cert:
			// ok2".
			return EncryptedContent(VpnClientRequestResultModel<VpnCreateOpenVpnConnectSettingsResultModel>.ForExitCode(0)
				.WithStdError($"Generate: {generateResult.ErrorOutput}{Environment.NewLine}Cert: {certResult.ErrorOutput}")
				.WithStdOutput($"Generate: {generateResult.StandardOutput}{Environment.NewLine}Cert: {certResult.StandardOutput}")
				.WithOpenVpnSettings(certResult.Result));
		}

		/// <summary>
		/// Revoke client connectivity settings for OpenVpn.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(VpnClientRequestModel), RequestGatewayMode.NotNeeded)]
		public async Task<IActionResult> RevokeOpenVpnConnectClient([FromBody] EncryptedTransferObject transferObject)
		{
			// Reads the body with the same request model as CreateOpenVpnConnectSettings, but only
			// Username is used.
			VpnClientRequestModel requestModel = GetModel<VpnClientRequestModel>();

			// The string argument selects the RevokeOpenVpnConnectClient overload that takes a
			// username, not this action, which takes an EncryptedTransferObject, so this is not a
			// recursive call.
			var revokeResult = await RevokeOpenVpnConnectClient(requestModel.Username);
			if (!revokeResult.Success)
				return EncryptedContent(VpnClientRequestResultModel<VpnRevokeOpenVpnConnectClientResultModel>.ForExitCode(revokeResult.ExitCode)
					.WithStdOutput(revokeResult.StandardOutput)
					.WithStdError(revokeResult.ErrorOutput)
					.WithFailure(revokeResult.Failure));

			// A successful revoke answers with exit code 0 and the process output, but with no
			// OpenVPN settings.
			return EncryptedContent(VpnClientRequestResultModel<VpnRevokeOpenVpnConnectClientResultModel>.ForExitCode(0)
				.WithStdError(revokeResult.ErrorOutput)
				.WithStdOutput(revokeResult.StandardOutput));
		}

		#endregion

		/// <summary>
		/// Deletes a user.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		[HttpPost]
		[Route("Homematic/DeleteVpnUser")]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicDeleteVpnUserRequestModel), RequestGatewayMode.NotNeeded)]
		public async Task<IActionResult> DeleteVpnUser([FromBody] EncryptedTransferObject transferObject)
		{
			// The body is HomematicDeleteVpnUserRequestModel, matching the filter attribute.
			var model = GetModel<HomematicDeleteVpnUserRequestModel>();

			HomematicDeleteVpnUserResultModel returnModel;
			var username = model.Username;
			// Derives a second name with dots replaced by hyphens, so "user.name" becomes
			// "user-name". RemoveProxy receives both forms.
			var confUsername = model.Username.Replace('.', '-');

			Logger.LogInformation("Delete HConnect platform user");
			Logger.LogInformation("Username            : {Username}", username);

			// Revokes the user's OpenVPN client first. The correlation text ties the remote run to
			// this request's trace identifier.
			var processResult = await ServiceProvider.SecureShellManager()
				.CreateProcess("RevokeClient")
				.WithProcessDescription("Revoke openvpn client")
				.WithArguments(username)
				.WithCorrelationInformation($"GaldaRel: '{HttpContext.TraceIdentifier}'")
				.ExecuteAsync();
			processResult.LogResult(Logger);

			// If revocation fails, the reply reports that failure and RemoveProxy is not run, so
			// the proxy stays in place.
			if (!processResult.Success)
			{
				returnModel = new HomematicDeleteVpnUserResultModel
				{
					ExitCode = processResult.ExitCode,
					StdError = processResult.ProcessErrorConsole,
					StdOutput = processResult.ProcessOutputConsole,
					Error = processResult.Error
				};
				// The model is serialized here with Formatting.None and returned via Content,
				// after EncryptModelResult, rather than through EncryptedContent.
				EncryptModelResult();
				return Content(JsonConvert.SerializeObject(returnModel, Formatting.None));
			}

			// The same processResult variable is reused, so the reply built below describes only
			// this second step.
			processResult = await ServiceProvider.SecureShellManager()
				.CreateProcess("RemoveProxy")
				.WithProcessDescription("Remove nginx proxy")
				.WithArguments(username, confUsername)
				.WithCorrelationInformation($"GaldaRel: '{HttpContext.TraceIdentifier}'")
				.ExecuteAsync();
			processResult.LogResult(Logger);

			// The revoke step's output was logged above but is not included here; only
			// RemoveProxy's exit code and consoles are returned.
			returnModel = new HomematicDeleteVpnUserResultModel
			{
				ExitCode = processResult.ExitCode,
				StdError = processResult.ProcessErrorConsole,
				StdOutput = processResult.ProcessOutputConsole,
				Error = processResult.Error
			};
			EncryptModelResult();
			return Content(JsonConvert.SerializeObject(returnModel, Formatting.None));
		}

		/// <summary>
		/// Resets a HomematicRemote nginx proxy entry.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		/// <returns>IActionResult.</returns>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicRemoteCreateProxyRequestModel), RequestGatewayMode.Required)]
		public async Task<IActionResult> HomematicRemoteResetProxy([FromBody] EncryptedTransferObject transferObject)
		{
			var model = GetModel<HomematicRemoteCreateProxyRequestModel>();

			HomematicRemoteCreateProxyResultModel returnModel;
			var username = model.Username;
			var confUsername = model.Username.Replace('.', '-');
			// Every "$" in the password becomes "\$" using ordinal matching, so "a$b" is passed on
			// as "a\$b".
			var password = model.HomematicRemotePassword.Replace("$", "\\$", StringComparison.Ordinal);

			// The gateway's Homematic hostname is only written to the log in this action.
			var homematicHostname = Gateway.ClientConfiguration.HomematicHostname;
			var emailAddress = model.EmailAddress;

			Logger.LogInformation("Reset HomematicRemote Proxy");
			Logger.LogInformation("Username            : {Username}", username);
			Logger.LogInformation("Email-Address       : {EmailAddress}", emailAddress);
			Logger.LogInformation("Virtual IP          : {VirtualIp}", homematicHostname);

			// The argument order here is confUsername, username, password. RemoveProxy takes
			// username first, then confUsername.
			var processResult = await ServiceProvider.SecureShellManager()
				.CreateProcess("ResetProxy")
				.WithProcessDescription("Reset nginx proxy")
				.WithArguments(confUsername, username, password)
				.WithCorrelationInformation($"GaldaRel: '{HttpContext.TraceIdentifier}'")
				.ExecuteAsync();
			processResult.LogResult(Logger);

			// The URL is built whether or not the process succeeded, from the raw username rather
			// than the hyphenated form. A base "B" and username "user.name" give
			// "B/hm_user.name/".
			returnModel = new HomematicRemoteCreateProxyResultModel
			{
				Url = $"{Router.RouterConfiguration.HomematicRemoteBaseUrl}/hm_{username}/",
				ExitCode = processResult.ExitCode,
				StdError = processResult.ProcessErrorConsole,
				StdOutput = processResult.ProcessOutputConsole,
				Error = processResult.Error
			};
			EncryptModelResult();
			return Content(JsonConvert.SerializeObject(returnModel, Formatting.None));
		}

		/// <summary>
		/// Deactivates a HomematicRemote nginx proxy entry.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		/// <returns>IActionResult.</returns>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicRemoteCreateProxyRequestModel), RequestGatewayMode.Required)]
		public async Task<IActionResult> HomematicRemoteDeactivateProxy([FromBody] EncryptedTransferObject transferObject)
		{
			// Deactivation reuses the create-proxy request model, but the password field is not
			// read.
			var model = GetModel<HomematicRemoteCreateProxyRequestModel>();

			HomematicRemoteCreateProxyResultModel returnModel;
			var username = model.Username;
			var confUsername = model.Username.Replace('.', '-');

			var homematicHostname = Gateway.ClientConfiguration.HomematicHostname;
			var emailAddress = model.EmailAddress;

			Logger.LogInformation("Deactivate HomematicRemote Proxy");
			Logger.LogInformation("Username            : {Username}", username);
			Logger.LogInformation("Email-Address       : {EmailAddress}", emailAddress);
			Logger.LogInformation("Virtual IP          : {VirtualIp}", homematicHostname);

			// Runs the same RemoveProxy step as the second half of DeleteVpnUser, but without
			// revoking the OpenVPN client first.
			var processResult = await ServiceProvider.SecureShellManager()
				.CreateProcess("RemoveProxy")
				.WithProcessDescription("Remove nginx proxy")
				.WithArguments(username, confUsername)
				.WithCorrelationInformation($"GaldaRel: '{HttpContext.TraceIdentifier}'")
				.ExecuteAsync();
			processResult.LogResult(Logger);

			// The URL is returned even though the proxy was just removed, with the same format as
			// in HomematicRemoteResetProxy.
			returnModel = new HomematicRemoteCreateProxyResultModel
			{
				Url = $"{Router.RouterConfiguration.HomematicRemoteBaseUrl}/hm_{username}/",
				ExitCode = processResult.ExitCode,
				StdError = processResult.ProcessErrorConsole,
				StdOutput = processResult.ProcessOutputConsole,
				Error = processResult.Error
			};
			EncryptModelResult();
			return Content(JsonConvert.SerializeObject(returnModel, Formatting.None));
		}

		/// <summary>
		/// Initiates the homematic remote configuration.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicRemoteCreateProxyRequestModel), RequestGatewayMode.Required)]
		[Route("Homematic/HomematicRemoteCreateProxy")]
		public async Task<IActionResult> HomematicRemoteCreateProxy([FromBody] EncryptedTransferObject transferObject)
		{
			HomematicRemoteCreateProxyRequestModel model = GetModel<HomematicRemoteCreateProxyRequestModel>();

			// All of the proxy creation happens in HomematicRemoteCreateProxyInternalAsync. This
			// action only unpacks the request and serializes the result.
			HomematicRemoteCreateProxyResultModel result = await HomematicRemoteCreateProxyInternalAsync(model);
			EncryptModelResult();
			return Content(JsonConvert.SerializeObject(result, Formatting.None));
		}

		/// <summary>
		/// Modify client log.
		/// </summary>
		/// <param name="transferObject">Encrypted request body.</param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(GaldaRelClientLogRequestModel), RequestGatewayMode.Required)]
		[Route("Homematic/ClientLog")]
		public IActionResult ClientLogAction([FromBody] EncryptedTransferObject transferObject)
		{
			GaldaRelClientLogRequestModel model = GetModel<GaldaRelClientLogRequestModel>();

			// DisableClient is checked first, so a request that sets both flags only disables the
			// account's client log.
			if (model.DisableClient)
			{
				ClientLog.DisableClientLog(model.Account);

				EncryptModelResult();
				return Content(JsonConvert.SerializeObject(new ClientLogs(true, "Client log disabled", null), Formatting.None));
			}

			if (model.EnableClient)
			{
				// Enabling returns a fixed message and no log entries.
				ClientLog.EnableClientLog(model.Account);

				EncryptModelResult();
				return Content(JsonConvert.SerializeObject(new ClientLogs(true, "Client log enabled", null), Formatting.None));
			}

			EncryptModelResult();
			// With neither flag set, the reply carries the account's log as returned by
			// ClientLog.Flush, with an empty message.
			return Content(JsonConvert.SerializeObject(new ClientLogs(true, string.Empty, ClientLog.Flush(model.Account))));
		}

		/// <summary>
		/// Homematic program list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicEmptyRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicPrograms([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicPrograms requested. Returning programs from cache");

			// ToList evaluates the sequence before EncryptModelResult is called and the response
			// text is built.
			var programs = Gateway.GetHomematicPrograms().ToList();
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetHomematicProgramsConfirmation(programs));
		}

		/// <summary>
		/// Homematic room list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicEmptyRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicRooms([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicRooms requested. Returning rooms from cache");

			// Rooms follow the same sequence as programs: load, encrypt flag, then format.
			var rooms = Gateway.GetHomematicRooms().ToList();
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetHomematicRoomsConfirmation(rooms));
		}

		/// <summary>
		/// Homematic variable list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicScopeObjectRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicVariables([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicVariables requested. Returning variables from cache");

			var model = GetModel<HomematicScopeObjectRequestModel>();
			// When QuerySpecificIds is false, null is passed and any VariableIds in the model are
			// ignored.
			var variableIds = model.QuerySpecificIds ? model.VariableIds : null;
			var variables = Gateway.GetHomematicSystemvariables(variableIds).ToList();
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetHomematicVariablesConfirmation(variables));
		}

		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
		public ActionResult EntertainmentChannels([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("EntertainmentChannels requested. Returning channels from cache");

			// Unlike the other channel actions, this one does not read its
			// HomematicChannelsRequestModel body.
			var channels = Gateway.GetEntertainmentChannels().ToList();
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetEntertainmentDeviceChannelsConfirmation(channels));
		}

		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicAddWatchChannelRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicAddWatchChannel([FromBody] EncryptedTransferObject transferObject)
		{
			var model = GetModel<HomematicAddWatchChannelRequestModel>();

			// Only one channel can be watched, so a later call replaces the previous address.
			Gateway.WatchChannelForEvents = model.ChannelAddress;
			// The watch expires two minutes from now, using local time from DateTime.Now.
			Gateway.WatchChannelForEventsUntil = DateTime.Now.AddMinutes(2);

			EncryptModelResult();
			// Replies with an empty JSON object, since there is nothing to report.
			return Content("{ }");
		}


		/// <summary>
		/// Homematic watchable channel list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicWatchableChannels([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicWatchableChannels requested. Returning channels from cache");

			// Calls GetHomematicChannels with no arguments, while HomematicChannels below passes
			// (true, true). Both results then go through PossiblyUpdateChannelName before
			// formatting.
			var channels = Gateway.GetHomematicChannels().ToList();
			var channelsEditedForAlexa = Gateway.PossiblyUpdateChannelName(channels);
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetHomematicChannelsConfirmation(channelsEditedForAlexa));
		}

		/// <summary>
		/// Homematic channel list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicChannels([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicChannels requested. Returning channels from cache");

			// The flags (true, true) are the only difference from HomematicWatchableChannels in
			// how the list is fetched.
			var channels = Gateway.GetHomematicChannels(true, true).ToList();
			var channelsEditedForAlexa = Gateway.PossiblyUpdateChannelName(channels);
			EncryptModelResult();
			string response = AlexaConnectedHomeResult.GetHomematicChannelsConfirmation(channelsEditedForAlexa);
			return Content(response);
		}

		/// <summary>
		/// Smarthome Skill - Discovery | https://developer.amazon.com/de/docs/device-apis/alexa-discovery.html
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
		public IActionResult AlexaSmarthomeDevices([FromBody] EncryptedTransferObject transferObject)
		{
			HomematicChannelsRequestModel model = GetModel<HomematicChannelsRequestModel>();

			// The single Scopes value from the request is wrapped in a one-element array for
			// GetValidAlexaSmartHomeDevices.
			var skills = Gateway.GetValidAlexaSmartHomeDevices(new[] { model.Scopes });

			// Keeps only devices marked ExposeToAlexa, not hidden, and with a non-empty
			// FriendlyName. The others are left out of the discovery response.
			var validSkills = skills.Where(d => d.ExposeToAlexa && !d.Hide && !string.IsNullOrEmpty(d.FriendlyName)).ToList();
			foreach (AlexaSmartHomeDevice alexaSmartHomeDevice in validSkills)
			{
				// Names and appliance ids are cleaned in place on the filtered objects. A null
				// ApplianceId becomes an empty string through the ?? fallback.
				alexaSmartHomeDevice.FriendlyName = alexaSmartHomeDevice.FriendlyName?.CleanFriendlyName() ?? "";
				alexaSmartHomeDevice.ApplianceId = alexaSmartHomeDevice.ApplianceId?.CleanApplianceId() ?? "";
			}

			EncryptModelResult();
			var response = AlexaConnectedHomeResult.GetHomematiSmarthomeDevicesConfirmation(validSkills);
			return Content(response);
		}

		/// <summary>
		/// Homematic virtual room group channel list
		/// </summary>
		/// <param name="transferObject"></param>
		[HttpPost]
		[HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(HomematicChannelsRequestModel), RequestGatewayMode.Required)]
		public ActionResult HomematicGroupChannels([FromBody] EncryptedTransferObject transferObject)
		{
			Logger.LogInformation("HomematicVirtualRoomGroupChannels requested. Returning channels from cache");

			// Here Scopes is passed directly, not wrapped in an array as in AlexaSmarthomeDevices.
			var virtualRoomGroupChannels = Gateway.GetVirtualRoomGroupDevices(GetModel<HomematicChannelsRequestModel>().Scopes);
			EncryptModelResult();
			return Content(AlexaConnectedHomeResult.GetHomematicVirtualRoomGroupChannelsConfirmation(virtualRoomGroupChannels));
		}
	}
}
