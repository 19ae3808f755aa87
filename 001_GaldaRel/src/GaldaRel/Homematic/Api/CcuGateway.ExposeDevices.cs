using GaldaRel.Exceptions;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.Controller;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.HConnect.Backend.ApiClient.Models;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;
using DALDANEX.Homematic.ApiClient.Interfaces;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Serilog.Context;
using Serilog.Core;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Xml.Serialization;

// ReSharper disable AccessToDisposedClosure
// ReSharper disable UnusedParameter.Local

namespace GaldaRel.Homematic.Api
{
	/// <summary>
	/// Service client which encapsulates all functionalities to connect the
	/// CCU related services and process all incoming requests.
	/// </summary>
	public partial class CcuGateway : ICcuGateway
	{
		/// <summary>
		/// Exposes devices that are configured in the <see cref="AlexaSmartHomeDevice"/>file.
		/// </summary>
		/// <returns>Returns a task that terminates when all events are sent.</returns>
		public async Task ExposeDevicesInBackgroundAsync(string eventSourceDescription, string forScopedUsername, TimeSpan delay, params string[] scopes)
		{
			// Fire-and-forget: the returned task completes at once, before the delay elapses, so
			// the caller never waits for or sees the expose. ExposeDevicesAsync turns exceptions
			// inside its try block into a Failure result, and that result is discarded here.
			_ = Task.Run(async () =>
			{
				await Task.Delay(delay);
				await ExposeDevicesAsync(eventSourceDescription, scopes, forScopedUsername);
			});
			await Task.CompletedTask;
		}

		/// <summary>
		/// Posts one backend log per connected account. Each detail entry pairs one send result
		/// with the exposed endpoints whose ApplianceId that result lists as affected. If the
		/// backend call throws, the loop ends and later accounts get no log; the caller catches and
		/// logs this.
		/// </summary>
		private async Task ExposeEventGatewayLog(AlexaGatewayEventSource eventSource, string eventSourceDescription, IEnumerable<AlexaSmartHomeEndpoint> affectedEndpoints,
			IEnumerable<EventGatewayLog> eventlogs)
		{
			var logsByAccount = eventlogs.GroupBy(el => el.ConnectedAccountId);
			foreach (var logs in logsByAccount)
			{
				// Every log in a group shares the account id, but the username comes from the
				// first log only.
				var fromUser = logs.First().Username;
				var forAccount = logs.Key;
				var accountLogs = logs.ToList();
				// SortOrder ranks NoError as 0, NoEndpoints as 2 and every other status as 1.
				var exposeLog = new AlexaEventGatewayEventLogModel
				{
					LogTimestamp = DateTime.UtcNow,
					Username = fromUser,
					ConnectedAccountId = forAccount,
					LogType = $"{eventSource}",
					EventSourceDescription = eventSourceDescription,
					Details = accountLogs.SelectMany(eventLogOfAccount =>
						affectedEndpoints
							.Where(dte => eventLogOfAccount.AffectedApplianceIds.Contains(dte.ApplianceId))
							.Select(d => new AlexaEventGatewayEventLogDetailModel
							{
								ApplianceId = d.ApplianceId,
								FriendlyName = d.FriendlyName,
								FriendlyDescription = d.FriendlyDescription,
								SendEventResult = $"{eventLogOfAccount.SendEventResult}",
								SortOrder = eventLogOfAccount.SendEventResult switch
								{
									AlexaEventGatewayStatus.NoError => 0,
									AlexaEventGatewayStatus.NoEndpoints => 2,
									_ => 1
								},
							})
					).ToList(),
				};
				var apiClient = ServiceProvider.GetRequiredService<IBackendApiClient>();
				await apiClient.AlexaEventGatewayEventLogAsync(exposeLog);
			}
		}

		/// <summary>
		/// Sends a doorbell event.
		/// </summary>
		/// <param name="receiver">The receiver of the event.</param>
		/// <param name="connectedAccountId">The connected account id of the receiver.</param>
		/// <param name="applianceId">The appliance id of the doorbell.</param>
		/// <returns>Returns the event that is sent.</returns>
		public async Task<AlexaEventGatewayResult> SendDoorbellEventAsync(string receiver, int? connectedAccountId, string applianceId)
		{
			var result = ServiceProvider
				.NewAlexaGatewayEvent(AlexaEventGatewayEventType.DoorbellPressEvent)
				.For(receiver, connectedAccountId)
				.OfApplianceId(applianceId)
				.WithPayload(AlexaEventCauseType.PhysicalInteraction);

			// The first argument is the same flag that ExposeEndpoints passes as
			// collectErrorsOnly; it is always false here.
			return await AlexaEventGateway.SendEventAsync(false, result);
		}

		/// <summary>
		/// Exposes devices that are configured in the <see cref="AlexaSmartHomeDevice"/> file.
		/// </summary>
		/// <returns>Returns the events that are sent.</returns>
		public async Task<ExposeDevicesRequestResult> ExposeDevicesAsync(
			string eventSourceDescription, string[] scopes, string forScopedUsername, string deviceAddress = null, bool includeEventsInResult = false)
		{
			var sentEvents = new List<string>();
			var result = new ExposeDevicesRequestResult
			{
				Status = ExposeDevicesStatus.Pending,
				StatusDetails = ""
			};

			try
			{
				var endpointsToExpose = GetEndpointsToExpose(deviceAddress, out var getEndpointsStatus, out var numberOfDevices, out var numberOfDevicesToExpose,
					out var validSmartDevices, scopes);
				if (getEndpointsStatus != ExposeDevicesStatus.Pending)
				{
					result.NumberOfDevices = numberOfDevices;
					result.NumberOfDevicesToExpose = numberOfDevicesToExpose;
					Logger.LogWarning("No endpoints found to expose to alexa for account '{Account}'", ClientConfiguration.Username);
					result.Status = getEndpointsStatus;
					return result;
				}

				/* If a scoped username is provided, just expose for user indicated with the connected
				 * account-id = 0. This account id is used for user containers. */
				List<int> connectedAccountIds;
				if (string.IsNullOrEmpty(forScopedUsername))
				{
					connectedAccountIds = AlexaEventGateway.ConnectedAccountIdsOfEventReceiver(ClientConfiguration.Username).ToList();
				}
				else
				{
					connectedAccountIds = new List<int> { 0 };
				}

				// This only logs. With no ids the loops below send nothing and
				// NumberOfExposedDevices stays 0.
				if (!connectedAccountIds.Any())
				{
					Logger.LogWarning("No connected account ids found. Cannot expose endpoints to alexa for account '{Account}'", ClientConfiguration.Username);
				}

				// One event id is shared by every chunk sent to every account in this run.
				var eventId = Guid.NewGuid();
				// Events go to the scoped user when one is given, otherwise to the configured main
				// username.
				var eventReceiver = string.IsNullOrEmpty(forScopedUsername) ? ClientConfiguration.Username : forScopedUsername;

				/* Chunk the endpoints */
				var endpointChunks = endpointsToExpose.Chunk(50).ToList();
				var connectedAccountsWithFailures = false;
				// collectErrors is never reset. After the first failed chunk, every later call
				// passes true, for this account and all following ones, and no further count or
				// status change is made.
				var collectErrors = false;
				var exposeLogs = new List<EventGatewayLog>();

				/* Each account should get the endpoints. Since control over endpoints is not synchronized, ignore
				 * error status for endpoints for <c>connectedAccountsWithFailures</c> without the connected account id 0.
				 * The connected account id 0 is the left coupled one. */
				foreach (var connectedAccountId in connectedAccountIds.OrderBy(i => i))
				{
					/* Chunk the endpoints into sets of 50, but do the chunking in the outer
					 * loop so each account chunks will be sent one after each other so events
					 * for the same device chunk are not sent at the same time. The mapping
					 * method to appliance event contexts is not thread-safe. */
					foreach (var endpointChunk in endpointChunks)
					{
						// The chunks are built once and reused for every account. For example, 120
						// endpoints give chunks of 50, 50 and 20.
						var (status, details, sent, exposeLog) =
							await ExposeEndpoints(collectErrors, endpointChunk, eventId, eventReceiver, connectedAccountId, includeEventsInResult);
						if (includeEventsInResult) { sentEvents.AddRange(sent); }

						/* If there are errors while exposing, stop if further exposes if not done so far */
						if (status != AlexaEventGatewayStatus.NoError && !collectErrors)
						{
							// Only the first failure is recorded. For an id above 0 it only sets
							// connectedAccountsWithFailures; otherwise it sets Status and
							// StatusDetails. Ids are sorted ascending, so 0 runs before the
							// positive ids, and once 0 has failed, later accounts are never
							// flagged.
							if (connectedAccountId > 0)
							{
								connectedAccountsWithFailures = true;
							}
							else
							{
								result.Status = status == AlexaEventGatewayStatus.SizeExceeded
									? ExposeDevicesStatus.EventSizeExceeded
									: ExposeDevicesStatus.Failure;
								result.StatusDetails = details;
							}

							/* This flag stops further exposes of events */
							collectErrors = true;
						}

						/* Collect result in any case */
						if (exposeLog is not null)
						{
							// Logs are kept after a failure too, so the backend log covers every
							// attempted chunk. A null log comes from a chunk whose send threw
							// inside ExposeEndpoints.
							exposeLogs.Add(exposeLog);
						}

						if (collectErrors)
						{
							continue;
						}

						/* Set the exposed devices just for the left coupled account */
						if (connectedAccountId == 0)
						{
							// Counts only for account 0 and only up to the first failure. For
							// example, chunks of 50, 50 and 20 that fail on the second chunk give
							// 50.
							result.NumberOfExposedDevices += endpointChunk.Length;
						}
					}
				}

				result.SubmittedGatewayContent = sentEvents.ToArray();
				result.ConnectedAccountsWithFailures = connectedAccountsWithFailures;
				result.Eventlogs = exposeLogs.ToArray();

				try
				{
					// Backend logging runs only after all sends. If it fails, the failure is
					// logged and the returned result is unchanged.
					await ExposeEventGatewayLog(AlexaGatewayEventSource.ExposeDevicesRequest, eventSourceDescription, endpointsToExpose, exposeLogs);
				}
				catch (Exception e)
				{
					Logger.LogError(e, "Exposing event gateway logs failed");
				}

				return result;
			}
			catch (Exception e)
			{
				// Any other exception gives Failure with the exception message. Events collected
				// so far are still returned, but ConnectedAccountsWithFailures and Eventlogs stay
				// unset.
				result.Status = ExposeDevicesStatus.Failure;
				result.StatusDetails = e.Message;
				result.SubmittedGatewayContent = sentEvents.ToArray();
				return result;
			}
		}

		/// <summary>
		/// Gets all devies that can be deleted.
		/// </summary>
		/// <returns>Returns the build up deletable device objects.</returns>
		public async Task<IEnumerable<DeletableDevice>> GetDeletableDevicesAsync()
		{
			// Only devices with an ApplianceId are included, and several devices may share one
			// ApplianceId.
			var devicesWithApplianceId = GetValidAlexaSmartHomeDevices().Where(d => !string.IsNullOrEmpty(d.ApplianceId)).ToList();
			var groupedDevices =
				devicesWithApplianceId
					.GroupBy(d => d.ApplianceId)
					.ToDictionary(d => d.Key, d => d.ToList());

			var applianceIds = devicesWithApplianceId.Select(d => d.ApplianceId).Distinct().ToList();

			await Task.CompletedTask;
			// The ids keep first-appearance order, so the dictionary lookup always finds a group.
			// Devicenames joins the distinct friendly names of an id; for example "Lamp", "Lamp"
			// and "Desk" give "Lamp,Desk".
			return applianceIds.Select(id => new DeletableDevice
			{
				ApplianceId = id,
				Devicenames = string.Join(",", groupedDevices[id].Select(i => i.FriendlyName).Distinct())
			}).ToList();
		}

		/// <summary>
		/// Deletes a device matching the given appliance id from the mappings table.
		/// </summary>
		/// <param name="scopedUsernames">Scoped usernames to work on.</param>
		/// <param name="scopedUsersOnly">True if only scoped users should be affected.</param>
		/// <param name="deviceAddress">The device address of the specific device or null for all devices.</param>
		/// <param name="includeEventsInResult">Whether to include the sent data in the result body.</param>
		/// <returns>Returns the result.</returns>
		public async Task<DeleteDevicesRequestResult> DeleteDevicesAsync(string[] scopedUsernames, bool scopedUsersOnly,
			string deviceAddress = null, bool includeEventsInResult = false)
		{
			var processResult = new DeleteDevicesRequestResult();
			var validAlexaSmartHomeDevices = GetValidAlexaSmartHomeDevices().ToList();
			var devicesWithApplianceId = validAlexaSmartHomeDevices.Where(d => !string.IsNullOrEmpty(d.ApplianceId)).Distinct().ToList();
			if (!devicesWithApplianceId.Any())
			{
				processResult.Status = DeleteDeviceRequestStatus.NoValidDevicesFound;
				return processResult;
			}

			// deviceAddress is matched as a case-insensitive prefix of ApplianceId, so "abc"
			// selects "ABC123:1".
			var devicesToRemove = string.IsNullOrEmpty(deviceAddress)
				? devicesWithApplianceId
				: devicesWithApplianceId.Where(sd => sd.ApplianceId.StartsWith(deviceAddress, StringComparison.OrdinalIgnoreCase)).ToList();
			if (!devicesToRemove.Any())
			{
				processResult.Status = DeleteDeviceRequestStatus.NoDevicesSelected;
				return processResult;
			}

			var deleteResult = await DeleteDevicesAsync(
				devicesToRemove.Select(i => new DeletableDevice { ApplianceId = i.ApplianceId, DeleteDeviceStatus = DeleteDeviceStatus.NoError }).ToList(),
				scopedUsersOnly, scopedUsernames);
			// This counts the selected entries, not the outcome of the delete.
			processResult.NumberOfDevicesToDelete = devicesToRemove.Count;
			processResult.NumberOfDeletedDevices = deleteResult.NumberOfDeletedDevices;
			processResult.Status = deleteResult.Status;
			processResult.DeletedDevices = deleteResult.DeletedDevices;
			processResult.StatusDetails = deleteResult.StatusDetails;

			return processResult;
		}

		/// <summary>
		/// Gets a collection of all devices from the homematic backend that are valid for the alexa smart home profile.
		/// </summary>
		/// <param name="requestedScopes">Gets only matching for the requested scopes.</param>
		/// <returns>Returns a collection of alexa smart home profile devices.</returns>
		public IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevices(params string[] requestedScopes)
		{
			var validDevicesFromAllScopes = new List<AlexaSmartHomeDevice>();

			/* 1. Null or empty scopes issued for the generic options file and a possible main user */
			var checkForMainUser = requestedScopes == null || !requestedScopes.Any() || requestedScopes.Any(string.IsNullOrEmpty);
			if (checkForMainUser)
			{
				/* 1.1       For the generic options file, there are no username filters which means no
				 *           certain scope exists for this. Hence several files needs to be ignored in the backup
				 * 1.2       For the main user file, the scope always exists and must match with the main user option which
				 *           defines how consumed devices are mapped to appliance ids. */
				var validDevicesForAllScopes = GetValidAlexaSmartHomeDevicesForAllScopes();
				AddSmartHomeDevices(validDevicesFromAllScopes, validDevicesForAllScopes);

				/* Get devices for the main user scope */
				var validDevicesForMainUserScope = GetValidAlexaSmartHomeDevicesForMainUser(ClientConfiguration.MasterUserScope);
				AddSmartHomeDevices(validDevicesFromAllScopes, validDevicesForMainUserScope);
			}
			else
			{
				var validDevicesForSpecificScopes = GetValidAlexaSmartHomeDevicesForSpecificScopes(false, requestedScopes);
				AddSmartHomeDevices(validDevicesFromAllScopes, validDevicesForSpecificScopes);
			}

			return validDevicesFromAllScopes;
		}

		/// <summary>
		/// Gets current values for the given ise ids.
		/// </summary>
		/// <param name="iseIdList">List of ise ids.</param>
		/// <returns>Dictionary with iseIds and its current values.</returns>
		public async Task<Dictionary<string, string>> GetHomematicValues(params int[] iseIdList)
		{
			// Each id is passed to the string overload as its decimal text; for example, 1234
			// becomes "1234".
			var iseIdValueMap = await GetHomematicValues(iseIdList.Select(x => x.ToString()).ToArray());
			return iseIdValueMap;
		}

		/// <summary>
		/// Gets the current system state of the CCU.
		/// </summary>
		/// <returns>The system state with the unreachable devices.</returns>
		public async Task<HomematicSystemStateRepository> GetHomematicSystemState()
		{
			var result = new HomematicSystemStateRepository();

			try
			{
				var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
				// When the 10 seconds are exceeded, a TaskCanceledException is raised; it is
				// mapped below to HomematicTimeoutException.
				httpClient.Timeout = TimeSpan.FromSeconds(10);

				var url = $"addons/xmlapi/systemNotification.cgi";
				if (!string.IsNullOrEmpty(ClientConfiguration.XmlApiAuthorization))
				{
					// The sid parameter is added only when an authorization value is configured.
					url = QueryHelpers.AddQueryString("addons/xmlapi/systemNotification.cgi", "sid", ClientConfiguration.XmlApiAuthorization);
				}

				// The relative path is resolved against the base URI. If the base path does not
				// end with "/", its last segment is replaced.
				var requestUri = new Uri(ClientConfiguration.HomematicXmlApiUri, url);
				// do the request
				var response = await httpClient.GetAsync(requestUri);
				response.EnsureSuccessStatusCode();
				
				var stream = await response.Content.ReadAsStreamAsync();
				var serializer = new XmlSerializer(typeof(DALDANEX.Homematic.ApiClient.Models.XmlApi.HomematicSystemStateResponse));
				// The response body is decoded as ISO-8859-1, not as UTF-8.
				using var stringReader = new StreamReader(stream, System.Text.Encoding.GetEncoding("ISO-8859-1"));
				var resultObject = (DALDANEX.Homematic.ApiClient.Models.XmlApi.HomematicSystemStateResponse)serializer.Deserialize(stringReader);

				// A missing response or missing notification list gives an empty result, not an
				// error.
				if (resultObject?.Notifications is null)
				{
					return result;
				}

				foreach (var notification in resultObject.Notifications)
				{
					// Convert.ToInt32 throws on a non-numeric IseId, and that exception ends in
					// the last catch as HomematicUnhandledException. Notifications whose
					// datapoint, channel or device is not found are skipped.
					var datapoint = DeviceRepository.GetDatapoint(Convert.ToInt32(notification.IseId));
					var device = datapoint?.Channel?.Device;
					if (device is not null)
					{
						// Only UNREACH notifications count, compared case-insensitively, and a
						// name is added once per notification.
						if (notification.Type.Equals("UNREACH", StringComparison.OrdinalIgnoreCase))
						{
							result.UnreachableDevices.Add(device.Name);
						}
					}
				}
				return result;
			}
			catch (HttpRequestException exc)
			{
				throw new HomematicRequestException("Request was not successfully.", exc);
			}
			catch (TaskCanceledException exc)
			{
				throw new HomematicTimeoutException("Request was not successfully. A timeout occured.", exc);
			}
			catch (HomematicGetValuesException)
			{
				// This exception is rethrown unchanged so the general catch below does not wrap
				// it.
				throw;
			}
			catch (Exception exc)
			{
				throw new HomematicUnhandledException("Request was not successfully. An unhandled exception occured.", exc);
			}
		}
	}
}
