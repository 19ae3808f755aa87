/*
 * Removes devices from the Alexa side by sending DeleteReport events through the event gateway,
 * and reports an outcome for each device and for the request as a whole. DeleteDevicesAsync works
 * in phases. It first sends distinct appliance IDs in chunks of up to 50 for the configured
 * username; when scopedUsersOnly is set, it skips sending and treats every chunk as successful. It
 * then re-sends every fully completed chunk for each nonzero connected account ID and for each
 * username passed in forScopedUsernames. Each device's DeleteDeviceStatus moves from Pending to
 * Complete or Failed by ApplianceId match, while a shared failed flag and a deleted-device counter
 * feed the final status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldaRel.Extensions;
using GaldaRel.Models;
using GaldaRel.Models.Controller;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using Enumerations = DALDANEX.GaldaRel.ApiClient.Enumerations;
using Gateway = DALDANEX.GaldaRel.ApiClient.Models.Gateway;
namespace GaldaRel.Homematic.Api;
public partial class CcuGateway : ICcuGateway
{
    #region Methods
    /// <inheritdoc />
    public async Task<Gateway.DeleteDevicesRequestResult> DeleteDevicesAsync(ICollection<Gateway.DeletableDevice> devicesToRemove, bool scopedUsersOnly, params string[] forScopedUsernames)
    {
        // The configured username addresses the first phase and the non-scoped per-account
        // resends, and partialScope is reused as the scope of every event built below.
        var forUsername = ClientConfiguration.Username;
        var partialScope = AlexaEventGateway.GetRequestScope();

        var receiverAccountIds = AlexaEventGateway.ConnectedAccountIdsOfEventReceiver(forUsername);
        // Account ID 0 is dropped, so a receiver with only zero IDs leaves scopedUsers empty,
        // which can end the method early at the check after the first phase.
        var scopedUsers = receiverAccountIds.Where(id => id != 0).ToList();

        var distinctAppliances = devicesToRemove.ToList();
        // Every passed entry starts as Pending, and entries in chunks the loop never reaches
        // because it stopped early keep that status.
        distinctAppliances.ForEach(d => d.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Pending);

        // Duplicate IDs collapse before chunking, so 120 distinct IDs give chunks of 50, 50 and
        // 20. Entries that share an ApplianceId are updated together, since statuses are set by ID
        // match.
        var chunkedApplianceIds = distinctAppliances.Select(d => d.ApplianceId).Distinct().Chunk(50).ToList();
        var successfulChunks = new List<string[]>();

        var failed = false;
        var numberOfDeletedDevices = 0;

        foreach (var deviceIdChunk in chunkedApplianceIds)
        {
            AlexaDeleteReportEventPayload eventPayload = new()
            {
                Endpoints = deviceIdChunk.Select(endpointId => new AlexaEndpointId { EndpointId = endpointId }).ToArray(),
                Scope = partialScope
            };

            var deleteEvent = ServiceProvider
                .NewAlexaGatewayEvent(AlexaEventGatewayEventType.DeleteReport)
                .For(forUsername)
                .WithPayload(AlexaEventCauseType.UserInitiatedDeletion, eventPayload);

            AlexaEventGatewayResult result;

            if (scopedUsersOnly)
            {
                // No event is sent here: the chunk is marked Complete and is later re-sent only to
                // the scoped usernames, and the counter is not raised in this phase.
                result = AlexaEventGatewayResult.WithStatus(AlexaEventGatewayStatus.Successful);
            }
            else
            {
                result = await AlexaEventGateway.SendEventAsync(false, deleteEvent, eventPayload.Scope, false);
            }

            var successfulChunk = false;
            var fullFail = false;

            switch (result.Status)
            {
                case AlexaEventGatewayStatus.Successful:
                    distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Complete);
                    successfulChunk = true;
                    fullFail = true;

                    if (!scopedUsersOnly)
                    {
                        numberOfDeletedDevices += deviceIdChunk.Length;
                    }

                    // Pauses 750 ms after each successful chunk before continuing.
                    await Task.Delay(750);

                    break;

                case AlexaEventGatewayStatus.Queued:
                    // After a 2 second wait, the queued chunk is re-sent one device at a time, and
                    // each success is counted and marked Complete.
                    await Task.Delay(2000);
                    successfulChunk = true;

                    foreach (var deviceId in deviceIdChunk)
                    {
                        eventPayload = new()
                        {
                            Endpoints = [new AlexaEndpointId { EndpointId = deviceId }],
                            Scope = partialScope
                        };

                        deleteEvent = ServiceProvider
                            .NewAlexaGatewayEvent(AlexaEventGatewayEventType.DeleteReport)
                            .For(forUsername)
                            .WithPayload(AlexaEventCauseType.UserInitiatedDeletion, eventPayload);
                        result = await AlexaEventGateway.SendEventAsync(false, deleteEvent, eventPayload.Scope, false);

                        if (result.Status == AlexaEventGatewayStatus.Successful)
                        {
                            numberOfDeletedDevices++;
                            distinctAppliances.Where(i => i.ApplianceId == deviceId).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Complete);
                        }
                        else
                        {
                            // The first failed single send marks the whole chunk Failed, including
                            // devices just marked Complete and already counted, and clearing
                            // successfulChunk stops the outer loop.
                            failed = true;
                            distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Failed);
                            fullFail = true;
                            successfulChunk = false;
                            break;
                        }
                    }

                    break;

                case AlexaEventGatewayStatus.RuntimeException:
                case AlexaEventGatewayStatus.RecoverableRuntimeException:
                case AlexaEventGatewayStatus.RuntimeConfigurationException:
                case AlexaEventGatewayStatus.TransientRuntimeDatabaseException:
                case AlexaEventGatewayStatus.PersistencyRuntimeDatabaseConstraintViolationException:
                    // Runtime errors fail the chunk, and because successfulChunk stays false, no
                    // further chunks are processed.
                    failed = true;
                    distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Failed);
                    fullFail = true;
                    break;

                case AlexaEventGatewayStatus.UnhandledEventType:
                case AlexaEventGatewayStatus.IllegalArgument:
                case AlexaEventGatewayStatus.ResultTooLargeException:
                case AlexaEventGatewayStatus.TypeNameTooLongException:
                case AlexaEventGatewayStatus.TypeNameMissingException:
                case AlexaEventGatewayStatus.RemoteUrlMissingException:
                case AlexaEventGatewayStatus.RemoteUrlInvalidException:
                case AlexaEventGatewayStatus.EventIdMissingException:
                case AlexaEventGatewayStatus.EventCreationInstantInvalidFutureDriftException:
                    // Request-level errors fail only this chunk: successfulChunk is set so the
                    // loop moves on, but the check below keeps the chunk out of successfulChunks.
                    failed = true;
                    distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Failed);
                    successfulChunk = true;
                    break;

                default:
                    // Any status not listed above throws instead of being reported.
                    throw new ArgumentOutOfRangeException();
            }

            // Only chunks whose entries all ended Complete are re-sent in the later phases.
            if (successfulChunk && distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).All(i => i.DeleteDeviceStatus == Enumerations.DeleteDeviceStatus.Complete))
            {
                successfulChunks.Add(deviceIdChunk);
            }

            if (!successfulChunk)
            {
                break;
            }
        }

        Gateway.DeleteDevicesRequestResult? requestResult = null;

        if (!scopedUsersOnly)
        {
            // Failed with 0 deleted gives Failed, failed with some deleted gives PartialSuccess,
            // no failure with 0 gives AllAlreadyDeleted, and otherwise the status is AllDeleted.
            // For example, chunks of 50 and 50 where the second hits a runtime error give
            // PartialSuccess with 50. These values are not recalculated after the later phases.
            requestResult = new Gateway.DeleteDevicesRequestResult
            {
                DeletedDevices = distinctAppliances,
                Status = failed ? numberOfDeletedDevices == 0 ? Enumerations.DeleteDeviceRequestStatus.Failed : Enumerations.DeleteDeviceRequestStatus.PartialSuccess : numberOfDeletedDevices == 0 ? Enumerations.DeleteDeviceRequestStatus.AllAlreadyDeleted : Enumerations.DeleteDeviceRequestStatus.AllDeleted,
                NumberOfDeletedDevices = numberOfDeletedDevices,
                NumberOfDevicesToDelete = devicesToRemove.Count
            };
        }

        // Because && binds tighter than ||, this returns when no chunk fully succeeded, or when
        // there are neither nonzero account IDs nor scoped usernames. With scopedUsersOnly set,
        // the returned value is still null at this point.
        if (!successfulChunks.Any() || !scopedUsers.Any() && (forScopedUsernames == null || !forScopedUsernames.Any()))
        {
            return requestResult;
        }

        if (!scopedUsersOnly)
        {
            // Each connected account gets every successful chunk, addressed with both the
            // configured username and its ID. Results here change no device status or counter, and
            // a failed send ends this user and all remaining users.
            foreach (var scopedUser in scopedUsers)
            {
                AlexaEventGatewayResult? eventSendReport = null;

                foreach (var successfulChunk in successfulChunks)
                {
                    AlexaDeleteReportEventPayload eventPayload = new()
                    {
                        Endpoints = successfulChunk.Select(endpointId => new AlexaEndpointId { EndpointId = endpointId }).ToArray(),
                        Scope = partialScope
                    };

                    var deleteEvent = ServiceProvider
                        .NewAlexaGatewayEvent(AlexaEventGatewayEventType.DeleteReport)
                        .For(forUsername, scopedUser)
                        .WithPayload(AlexaEventCauseType.UserInitiatedDeletion, eventPayload);
                    eventSendReport = await AlexaEventGateway.SendEventAsync(false, deleteEvent, eventPayload.Scope, false);
                    if (eventSendReport.Status != AlexaEventGatewayStatus.Successful)
                    {
                        break;
                    }
                }

                if (eventSendReport is not { Status: AlexaEventGatewayStatus.Successful })
                {
                    break;
                }
            }
        }

        // A caller can pass null for the params array explicitly, so it is replaced by an empty
        // array.
        var forScopedUsernamesListRes = forScopedUsernames ?? Array.Empty<string>();

        foreach (var usernameForScopedUser in forScopedUsernamesListRes)
        {
            AlexaEventGatewayResult? eventSendReport = null;

            foreach (var deviceIdChunk in successfulChunks)
            {
                AlexaDeleteReportEventPayload eventPayload = new()
                {
                    Endpoints = deviceIdChunk.Select(endpointId => new AlexaEndpointId { EndpointId = endpointId }).ToArray(),
                    Scope = partialScope
                };

                var deleteEvent = ServiceProvider
                    .NewAlexaGatewayEvent(AlexaEventGatewayEventType.DeleteReport)
                    .For(usernameForScopedUser)
                    .WithPayload(AlexaEventCauseType.UserInitiatedDeletion, eventPayload);
                eventSendReport = await AlexaEventGateway.SendEventAsync(false, deleteEvent, eventPayload.Scope, false);

                if (eventSendReport.Status != AlexaEventGatewayStatus.Successful)
                {
                    // Runtime-type failures end sending for this username, while other failures
                    // mark only this chunk Failed and go on to the next one.
                    var stopSending = eventSendReport.Status is AlexaEventGatewayStatus.RuntimeException
                        or AlexaEventGatewayStatus.RecoverableRuntimeException
                        or AlexaEventGatewayStatus.RuntimeConfigurationException
                        or AlexaEventGatewayStatus.TransientRuntimeDatabaseException
                        or AlexaEventGatewayStatus.PersistencyRuntimeDatabaseConstraintViolationException;

                    failed = true;
                    distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Failed);

                    if (stopSending)
                    {
                        break;
                    }

                    continue;
                }

                distinctAppliances.Where(i => deviceIdChunk.Contains(i.ApplianceId)).ToList().ForEach(i => i.DeleteDeviceStatus = Enumerations.DeleteDeviceStatus.Complete);

                // The counter grows once per username, so two usernames with chunks of 50 and 10
                // that all succeed add 120.
                numberOfDeletedDevices += deviceIdChunk.Length;
            }

            // eventSendReport holds the last chunk's result. A failure on the final chunk, or a
            // runtime-type break, stops all remaining usernames, while an earlier non-runtime
            // failure followed by a success does not.
            if (eventSendReport is not { Status: AlexaEventGatewayStatus.Successful })
            {
                break;
            }
        }

        if (scopedUsersOnly)
        {
            // With scopedUsersOnly the result is built only now, so its counts and status reflect
            // the scoped-username sends alone, and NumberOfDevicesToDelete is the raw input count
            // including duplicates.
            requestResult = new Gateway.DeleteDevicesRequestResult
            {
                DeletedDevices = distinctAppliances
            };

            requestResult.Status = failed ? numberOfDeletedDevices == 0 ? Enumerations.DeleteDeviceRequestStatus.Failed : Enumerations.DeleteDeviceRequestStatus.PartialSuccess : numberOfDeletedDevices == 0 ? Enumerations.DeleteDeviceRequestStatus.AllAlreadyDeleted : Enumerations.DeleteDeviceRequestStatus.AllDeleted;
            requestResult.NumberOfDeletedDevices = numberOfDeletedDevices;
            requestResult.NumberOfDevicesToDelete = devicesToRemove.Count;
        }

        return requestResult;
    }
    #endregion
}
