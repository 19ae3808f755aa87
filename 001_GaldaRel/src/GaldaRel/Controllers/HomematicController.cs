/*
 * Builds the JSON replies a voice skill receives from the Homematic gateway: spoken answers with
 * card text, plain success flags, and German apology messages for Homematic failures. It also
 * resolves which discovered device a request targets, lists the scope names offered as preferred
 * identifiers, and phonetically adjusts a spoken room name. Queue, HTTP and VPN services come
 * lazily from the service provider handed to the base controller, and gateway state (discovered
 * devices, client configuration) is read on every call rather than cached here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalSoft.Hosting.BackgroundQueue;
using GaldaRel.Extensions;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;
using GaldaRel.Controllers.Base;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Models;
using GaldaRel.NetConfig;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ActionResult = Microsoft.AspNetCore.Mvc.ActionResult;
using GaldaRel.Enums;
using GaldaRel.Exceptions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models.Controller;
using System.Net.Http;

namespace GaldaRel.Controllers;

public partial class HomematicController : BaseController
{
	#region Private Readonly/Static Fields

	private readonly Lazy<BackgroundQueue> BackgroundQueueInitializer;
	private readonly Lazy<IXmlRpcEventQueue> XmlRpcEventQueueInitializer;
	private readonly Lazy<IClientConnectionQueue> ClientActionCommandQueueInitializer;
	private readonly Lazy<IHttpClientFactory> HttpClientFactoryInitializer;
	private readonly Lazy<IOpenVpnAdminApiClient> OpenVpnAdminClientInitializer;

	#endregion

	#region Private Properties

	/// <summary>
	/// Read through the gateway's client configuration on each access, so it follows whatever
	/// configuration the gateway currently holds.
	/// </summary>
	private AlexaSessionCache SessionCache => Gateway.ClientConfiguration.SessionCache;

	private BackgroundQueue BackgroundQueue => BackgroundQueueInitializer.Value;

	private IXmlRpcEventQueue XmlRpcEventQueue => XmlRpcEventQueueInitializer.Value;

	private IClientConnectionQueue ClientActionCommandQueue => ClientActionCommandQueueInitializer.Value;
	
	private IHttpClientFactory HttpClientFactory => HttpClientFactoryInitializer.Value;
	
	private IOpenVpnAdminApiClient OpenVpnAdminClient => OpenVpnAdminClientInitializer.Value;

	#endregion

	#region Constructors

	public HomematicController(IServiceProvider serviceProvider) : base(serviceProvider)
	{
		// Each Lazy defers GetRequiredService until its property is first read, so a missing
		// registration throws at that first use rather than when the controller is constructed.
		BackgroundQueueInitializer = new Lazy<BackgroundQueue>(() => ServiceProvider.GetRequiredService<BackgroundQueue>());
		XmlRpcEventQueueInitializer = new Lazy<IXmlRpcEventQueue>(() => ServiceProvider.GetRequiredService<IXmlRpcEventQueue>());
		ClientActionCommandQueueInitializer = new Lazy<IClientConnectionQueue>(() => ServiceProvider.GetRequiredService<IClientConnectionQueue>());
		HttpClientFactoryInitializer = new Lazy<IHttpClientFactory>(() => ServiceProvider.GetRequiredService<IHttpClientFactory>());
		OpenVpnAdminClientInitializer = new Lazy<IOpenVpnAdminApiClient>(() => ServiceProvider.GetRequiredService<IOpenVpnAdminApiClient>());
	}

	#endregion

	#region Private Methods

    /// <summary>
    /// Always reports status true; failure paths also answer through here, just with an apology as
    /// the speech.
    /// </summary>
    private ActionResult GetSpeechInformationResult(string speechData, bool asSsml = false, bool noCard = false, bool leaveSessionOpen = false, string variantCardData = "")
    {
        var actionResult = new
        {
            status = true,
            leaveSessionOpen,
            isSsml = asSsml,
            speechOutput = speechData,
            cardData = noCard ? string.Empty : !string.IsNullOrEmpty(variantCardData) ? variantCardData : asSsml ? speechData.ToCardData() : speechData
        };

        string json = JsonConvert.SerializeObject(actionResult);
        return Content(json);
    }

    /// <summary>
    /// Serialized with the anonymous property names, so the caller sees operationSuccessful and
    /// operationErrorString, the latter empty by default.
    /// </summary>
    private ActionResult GetInformationResult(bool operationSuccessful, string operationErrorString = "")
    {
        var actionResult = new
        {
            operationSuccessful,
            operationErrorString
        };

        string json = JsonConvert.SerializeObject(actionResult);
        return Content(json);
    }

    private ActionResult HandleGetHomematicValuesException(Exception exception)
    {
        // Logs message, stack trace and any inner message before choosing a reply, so the details
        // survive even though the user only hears a generic sentence.
        Logger.LogError("{ExceptionMessage}/{ExceptionStackTrace} [{InnerExceptionMessage}]", exception.Message, exception.StackTrace, exception.InnerException?.Message);
		
        // Types are tested in this order and the first match wins; any other exception falls
        // through to the unexpected-error message.
        if (exception is HomematicRequestException)
        {
            return GetSpeechInformationResult("Es tut mir leid, aber die angeforderte Information konnte nicht von der Homematic-Zentrale abgerufen werden.");
        }
        if (exception is HomematicTimeoutException)
        {
            return GetSpeechInformationResult("Es tut mir leid, aber die angeforderte Information konnte nicht von der Homematic-Zentrale abgerufen werden. Die Zentrale antwortete nicht rechtzeitig.");
        }
        if (exception is HomematicGetValuesException)
        {
            return GetSpeechInformationResult("Es tut mir leid, aber die angeforderte Information konnte nicht von der Homematic-Zentrale abgerufen werden. Es wurden nicht alle angeforderten Werte zurück geliefert.");
        }
		
        return GetSpeechInformationResult("Es tut mir leid, aber die angeforderte Information konnte nicht von der Homematic-Zentrale abgerufen werden. Es ist ein unerwarteter Fehler aufgetreten");
    }

    /// <summary>
    /// Returns null when no device can be determined, so callers must handle a missing result.
    /// </summary>
    private AlexaSmartHomeDevice GetRequestedDevice(DeviceActionRequestModel model)
    {
        // Check for special use case from skill warmup question
        bool simulateTurnOn = model.SimulateOnly && model.ApplianceId.Equals("FirstDevice", StringComparison.OrdinalIgnoreCase);

        AlexaSmartHomeDevice? aShd;
		
        if (simulateTurnOn)
        {
            // Set before the lookup, so warmup counts as done even if no suitable device exists.
            Backend.WarmupDone = true;
            // Picks the first discovered device having any channel with a turnOn datapoint.
            aShd = Gateway.DiscoveredDevices.FirstOrDefault(dd => dd.OperatableChannels.Any(oc => oc.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.turnOn)));
            if (aShd == null)
            {
                return null;
            }
            // Rewrites the caller's model in place, so after this call the request behaves like a
            // real turn-on for that device.
            model.Action = "TurnOnRequest";
            model.ApplianceId = aShd.ApplianceId;
        }
        else
        {
            #region Check for nulls

			// Refresh Discovery if null
			if (Gateway.DiscoveredDevices == null || !Gateway.DiscoveredDevices.Any())
			{
				Logger.LogWarning("DiscoveredDevices is null or empty. Triggering DeviceDiscovery");

				var logger = ClientLog.CreateClientLogger(Gateway.ClientConfiguration.Username, LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery);
				
				// Blocks on the asynchronous discovery via Result and gives up with null unless
				// the stream state is Success.
				var deviceDiscoveryResult = Gateway.DiscoverDevices(logger).Result;
				if (deviceDiscoveryResult.StreamState != ConnectedDevices.Configuration.Enumerations.DeviceConfigStreamStateEnum.Success)
				{
					return null;
				}
				// A successful discovery can still leave the list null, so it is checked again
				// before the lookup.
				if (Gateway.DiscoveredDevices == null)
				{
					return null;
				}
			}

			#endregion
		
			// Get the device
			aShd = Gateway.DiscoveredDevices.Where(d => d.ExposeToAlexa).FirstOrDefault(d => d.ApplianceId.Equals(model.ApplianceId, StringComparison.OrdinalIgnoreCase));
        }

		return aShd;
    }

    private ActionResult GetInformation_ValidScopes()
    {
        // Gathers the scopes of every operatable channel of all valid devices, removing exact
        // duplicates; with no gateway the list is empty.
        var scopes = Gateway?.GetValidAlexaSmartHomeDevices()
            .SelectMany(d => d.OperatableChannels.SelectMany(oc => oc.Scopes))
            .Distinct() ?? new List<string>();

		// Workaround:  "All" must not be part of the preferred identifier list!
		var preferredDeviceIdentifiers = scopes.Where(sd => !sd.Equals("All", StringComparison.OrdinalIgnoreCase) && !sd.Equals("Alle", StringComparison.OrdinalIgnoreCase)).ToList();
		
		var response = new
		{
			PreferredDeviceIdentifiers = preferredDeviceIdentifiers
		};

		string json = JsonConvert.SerializeObject(response);

		return Content(json);
    }

	/// <summary>
	/// Returns either the spoken room unchanged or with "zimmer" appended, never a name taken from
	/// the list.
	/// </summary>
	private static string FindMatchingRoom(List<string> rooms, string queryRoom)
	{
		string guess = GaldaRel.Models.ColognePhonetic.Phonetic(queryRoom);
		// Only built when the query lacks "Zimmer", so a query that already includes it is not
		// extended a second time.
		string guessMatchingRoomZimmer = queryRoom.Contains("Zimmer", StringComparison.OrdinalIgnoreCase) ? string.Empty : GaldaRel.Models.ColognePhonetic.Phonetic(queryRoom + "zimmer");

		// The query is kept as spoken when its Cologne phonetic code occurs in the rooms' combined
		// code; otherwise the "zimmer" variant is tried.
		string resultRoom = GaldaRel.Models.ColognePhonetic.Phonetic(rooms).Contains(guess, StringComparison.OrdinalIgnoreCase) ? queryRoom : GaldaRel.Models.ColognePhonetic.Phonetic(rooms).Contains(guessMatchingRoomZimmer, StringComparison.OrdinalIgnoreCase) ? queryRoom + "zimmer" : queryRoom;

		return resultRoom;
	}
	#endregion
}
