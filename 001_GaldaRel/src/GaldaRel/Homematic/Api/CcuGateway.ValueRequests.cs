/*
 * Reads data from a Homematic CCU's XML API over HTTP and turns it into per-device query results.
 * Each request parses the query of a preconfigured UriBuilder, adds the IDs to fetch and, when
 * configured, a session id, then sends a GET through the factory client named "TrustedCCU" and
 * deserializes the XML body with XmlSerializer, read as ISO-8859-1. The private
 * GetHomematicValues(params string[]) fetches raw datapoint values. The two device-level methods
 * first build one MasterValuesQueryResult per device and check that it exposes the needed
 * datapoints, then call that private method once with every datapoint ID and map the values back.
 * The low-level fetches throw Homematic-specific exceptions, while the device-level methods catch
 * everything and return error results instead.
 */
using GaldaRel.Enums;
using GaldaRel.Exceptions;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Linq;
using System.Xml.Serialization;

namespace GaldaRel.Homematic.Api
{
    public partial class CcuGateway : ICcuGateway
    {
        #region Core Request methods

        /// <summary>
        /// Fetches a single system variable by ISE ID and returns it keyed by the IseId the CCU
        /// reports. Exactly one entry must come back, or HomematicGetValuesException is thrown. A
        /// repeated IseId in the response makes Dictionary.Add throw, and the general catch wraps
        /// that as HomematicUnhandledException.
        /// </summary>
        public async Task<Dictionary<string, Systemvariable>> GetHomematicSystemvariableValue(string iseId)
        {
            //Anfrageergebnis
            var resultValues = new Dictionary<string, Systemvariable>();

            //Füge Anfrageparameter zu SysvarUriBuilder
            var sysvarUriParamDict = QueryHelpers.ParseQuery(SysvarUriBuilder.Query);
            // Dictionary.Add throws if the base query already has an ise_id key. This runs before
            // the try block, so such an exception reaches the caller unwrapped.
            sysvarUriParamDict.Add("ise_id", new StringValues(iseId));

            // A null or empty authorization value sends the request without a sid parameter.
            if (!string.IsNullOrEmpty(ClientConfiguration.XmlApiAuthorization))
            {
                sysvarUriParamDict.Add("sid", ClientConfiguration.XmlApiAuthorization);
            }

            // The parameters, including those parsed from the builder's query, are appended to
            // SysvarUri to form the final request string.
            var requestUriString = QueryHelpers.AddQueryString(SysvarUri.ToString(), sysvarUriParamDict.ToSimpleDictionary());

            try
            {
                // A fresh client comes from the factory on each call. The timeout has to be set
                // before the first request, because HttpClient rejects changes to it after it has
                // sent one.
                var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
                // When the 10-second limit expires, HttpClient raises TaskCanceledException, which
                // the catch below turns into HomematicTimeoutException.
                httpClient.Timeout = TimeSpan.FromSeconds(10);

                //GET (CCU ohne Client Zertifikat)
                var responseMessage = await httpClient.GetAsync(requestUriString);
                //Prüfe auf erfolgreichen Request
                responseMessage.EnsureSuccessStatusCode();
                //Lese Antwort
                var responseStream = await responseMessage.Content.ReadAsStreamAsync();

                //Deserialisiere Stream (Antwort)
                var xmlSerializer = new XmlSerializer(typeof(SystemVariableResponse));
                // The body is always decoded as ISO-8859-1, whatever the response headers declare.
                using (var reader = new StreamReader(responseStream, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    // If the XML deserializes to another type or has no Values, the result stays
                    // empty and the count check below rejects it.
                    if (xmlSerializer.Deserialize(reader) is SystemVariableResponse sysvarResponse && sysvarResponse.Values != null)
                    {
                        foreach (var sysvarResponseValues in sysvarResponse.Values)
                        {
                            resultValues.Add(sysvarResponseValues.IseId, sysvarResponseValues);
                        }
                    }
                }

                // For example, an unknown ISE ID that yields no values gives a count of 0, and two
                // values give 2; both throw.
                if (resultValues.Count != 1)
                {
                    // The dedicated catch below rethrows this unchanged, so the general catch does
                    // not wrap it.
                    throw new HomematicGetValuesException("Could not get all requested system variables from Homematic.");
                }

                return resultValues;
            }
            catch (HttpRequestException e)
            {
                // Covers connection failures and the non-success status raised by
                // EnsureSuccessStatusCode.
                throw new HomematicRequestException("Request was not successfully.", e);
            }
            catch (TaskCanceledException e)
            {
                // Must come before the general Exception catch, or timeouts would be reported as
                // unhandled errors.
                throw new HomematicTimeoutException("Request was not successfully. A timeout occured.", e);
            }
            catch (HomematicGetValuesException)
            {
                // Keeps the missing-values error as it is; without this clause the general catch
                // would wrap it.
                throw;
            }
            catch (Exception e)
            {
                // Anything else lands here, for example an InvalidOperationException from
                // XmlSerializer on malformed XML.
                throw new HomematicUnhandledException("Request was not successfully. An unhandled exception occured.", e);
            }
        }

        /// <summary>
        /// Fetches the current values of the given datapoint ISE IDs in one request and returns
        /// them as a map from ISE ID string to raw value string. The IDs are joined with commas, so
        /// ["1234","5678"] becomes "1234,5678". The result must hold exactly as many keys as IDs
        /// were passed. If an ID appears twice, it either yields fewer keys than the array length
        /// or a repeated key makes Add throw.
        /// </summary>
        private async Task<Dictionary<string, string>> GetHomematicValues(params string[] iseIdList)
        {
            //Anfrageergebnis
            var resultValues = new Dictionary<string, string>();

            //Zusammengesetzte ISE IDs
            var completeIseIdList = iseIdList.Aggregate(string.Empty, (current, iseId) => current + ((string.IsNullOrEmpty(current) ? "" : ",") + iseId));

            //Füge Anfrageparameter zu StateUriBuilder
            var stateUriParamDict = QueryHelpers.ParseQuery(StateUriBuilder.Query);
            // All IDs travel in one datapoint_id parameter. Dictionary.Add throws if the base
            // query already defines that key.
            stateUriParamDict.Add("datapoint_id", new StringValues(completeIseIdList));

            // As for system variables, the session id is added only when one is configured.
            if (!string.IsNullOrEmpty(ClientConfiguration.XmlApiAuthorization))
            {
                stateUriParamDict.Add("sid", ClientConfiguration.XmlApiAuthorization);
            }

            // The final request is built on StateUri with the merged parameters.
            var requestUriString = QueryHelpers.AddQueryString(StateUri.ToString(), stateUriParamDict.ToSimpleDictionary());

            try
            {
                // Same client and timeout handling as the system variable request: set the timeout
                // before sending, and a timeout surfaces as TaskCanceledException.
                var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
                httpClient.Timeout = TimeSpan.FromSeconds(10);

                //GET (CCU ohne Client Zertifikat)
                var responseMessage = await httpClient.GetAsync(requestUriString);
                //Prüfe auf erfolgreichen Request
                responseMessage.EnsureSuccessStatusCode();
                //Lese Antwort
                var responseStream = await responseMessage.Content.ReadAsStreamAsync();

                //Deserialisiere Stream (Antwort)
                var xmlSerializer = new XmlSerializer(typeof(ValueStateResponse));
                // The response is decoded as ISO-8859-1 regardless of headers.
                using (var reader = new StreamReader(responseStream, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    if (xmlSerializer.Deserialize(reader) is ValueStateResponse values && values.Values != null)
                    {
                        foreach (var rspv in values.Values)
                        {
                            // Keys are the IseId strings from the XML. Callers look them up with
                            // the datapoint ID's ToString(), so both must be formatted the same
                            // way.
                            resultValues.Add(rspv.IseId, rspv.Value);
                        }
                    }
                }

                // Every requested ID must be answered. For example, 3 IDs with 2 values in the
                // response throws HomematicGetValuesException.
                if (resultValues.Count != iseIdList.Length)
                {
                    throw new HomematicGetValuesException("Could not get all requested values from Homematic.");
                }

                // Returned only when the response has exactly one value for each requested ID.
                return resultValues;
            }
            catch (HttpRequestException e)
            {
                // The catch order matches the system variable method: request failures, timeouts,
                // the rethrown missing-values error, then everything else.
                throw new HomematicRequestException("Request was not successfully.", e);
            }
            catch (TaskCanceledException e)
            {
                // The timeout set above surfaces here as TaskCanceledException.
                throw new HomematicTimeoutException("Request was not successfully. A timeout occured.", e);
            }
            catch (HomematicGetValuesException)
            {
                // Rethrown unchanged so the caller still sees which values were missing.
                throw;
            }
            catch (Exception e)
            {
                // Catches deserialization errors, duplicate keys and any other failure.
                throw new HomematicUnhandledException("Request was not successfully. An unhandled exception occured.", e);
            }
        }

        /// <summary>
        /// Wraps one datapoint type in a list and delegates with no required types, so the
        /// per-device check compares against that single requested type.
        /// </summary>
        public async Task<List<MasterValuesQueryResult>> GetHomematicValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, OperationDatapointNameEnum datapointValueType)
        {
            var singleDatapointValueTypeList = new List<OperationDatapointNameEnum> { datapointValueType };
            var result = await GetHomematicValues(devicesToQuery, singleDatapointValueTypeList);
            return result;
        }

        /// <summary>
        /// Runs in two phases. First it builds one result per device and checks that the device
        /// exposes the needed datapoints; if any check fails, it returns without network traffic.
        /// Otherwise it fetches all datapoint values in one request and fills each
        /// RequestedDatapointValues. Failures are reported through ErrorOccured and ErrorString on
        /// the returned entries, never as exceptions.
        /// </summary>
        public async Task<List<MasterValuesQueryResult>> GetHomematicValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, List<OperationDatapointNameEnum> datapointValueTypes, List<OperationDatapointNameEnum>? requiredDatapointValueTypes = null)
        {
            //Anfrageergebnis für alle abzufragenden Geräte
            var queryResultList = new List<MasterValuesQueryResult>();

            // All failures inside this block are caught below and converted into a single error
            // result.
            try
            {
                // Logged once at the start of each device query.
                Logger.LogInformation("Action          : Get values of all requested devices");

                //Aktiviere Fehlermeldung (falls nicht alle Geräte erfolgreich abgefragt wurden).
                var recGetHmValuesFailed = false;

                //Zähler: Anzahl aller abzufragenden Geräte.
                var devicesToQueryCount = devicesToQuery.Count;
                //Zähler: Anzahl aller Anfrageergebnis mit Fehler.
                var devicesToQueryFailedCounter = 0;
                //Liste: Namen aller Geräte deren Anfrageergebnisse einen Fehler enthalten.
                var devicesToQueryFailedList = new List<string>();

                // The dictionary key is the device's ISE ID, and the value is the device whose
                // channels hold the datapoint IDs.
                foreach (var deviceToQuery in devicesToQuery)
                {
                    // Stored on the result so later steps and callers can identify the device.
                    var deviceIseId = deviceToQuery.Key;
                    // The device supplies the channels, the friendly name and the off-state
                    // setting used below.
                    var device = deviceToQuery.Value;

                    // QueryDatapoints flattens, across every operatable channel, each (datapoint
                    // type, ISE ID) pair whose type was requested. QueryOffStateValue comes from
                    // the first channel that has any requested type, or is empty if none does.
                    var queryResult = new MasterValuesQueryResult
                    {
                        //Homematic Gerät
                        AlexaSmartHomeDevice = device,

                        //Homematic ISE ID des Geräts
                        DeviceIseId = deviceIseId,

                        //Liste mit Masterwerten (leer)
                        MasterValues = new Dictionary<string, string>(),

                        //ISE IDs der abzufragenden Datenpunkte
                        QueryDatapoints = device.OperatableChannels
                            .SelectMany(oc => oc.OperationDatapointIseIds
                                .Where(ocdp => datapointValueTypes.Contains(ocdp.Key)))
                            .ToList(),

                        //Wert für den Ausschaltzustand (aus Konfiguration; Standard ist leer)
                        QueryOffStateValue = device.OperatableChannels
                            .FirstOrDefault(oc => oc.OperationDatapointIseIds
                                .Any(ocdp => datapointValueTypes.Contains(ocdp.Key)))?.Device.DevicePropertyInfo.PropertyAttribute.QueryOffStateValue ?? string.Empty,
                    };

                    //Prüfe ob alle ISE IDs des Geräts vorhanden sind
                    if (requiredDatapointValueTypes != null && requiredDatapointValueTypes.Any())
                    {
                        //Anzahl der vorhandenen Datenpunkte pro Gerät
                        var datapointCounter = device.OperatableChannels
                            .SelectMany(oc => oc.OperationDatapointIseIds
                                .Where(ocdp => requiredDatapointValueTypes.Contains(ocdp.Key)))
                            .Count();

                        //Anzahl der vorhandenen Datenpunkte ungleich der Anzahl erforderlicher Datenpunkte
                        if (datapointCounter != requiredDatapointValueTypes.Count)
                        {
                            //Schalte Fehler an (falls Gerät keine Record Werten hat)
                            Logger.LogError("Error           : Got only {DatapointCounter} of {Count} required datapoint values", datapointCounter, requiredDatapointValueTypes.Count);

                            // With required types, a shortfall marks this result and still adds it
                            // to the list. The comparison counts matching datapoint entries rather
                            // than distinct types: required [A, B] with A on two channels gives 2
                            // and passes.
                            queryResult.ErrorOccured = true;
                            // The message names this device so the caller can tell the user which
                            // device lacks the datapoints.
                            queryResult.ErrorString = "Das Gerät " + device.FriendlyName + " kann die benötigten Informationen für diese Anfrage nicht liefern. Bitte prüfen Sie die Schaltkanalbenennungen in Ihrer Homematic Konfiguration.";
                            // This flag stops the batched fetch after the loop, so no network
                            // request is sent for any device.
                            recGetHmValuesFailed = true;
                        }
                    }
                    //Besitzt Gerät nicht alle angeforderten ISE Ids
                    else if (queryResult.QueryDatapoints.Count != datapointValueTypes.Count)
                    {
                        // This branch runs only when no required types were given. It compares the
                        // number of matching datapoints with the number of requested types.
                        devicesToQueryFailedCounter++;
                        // Collects the names so the final message can list every device that
                        // failed.
                        devicesToQueryFailedList.Add(device.FriendlyName);

                        //Überspringe fehlerhaftes Anfrageergebnis
                        if (devicesToQueryCount > devicesToQueryFailedCounter)
                        {
                            // A failing device is dropped while at least one device could still
                            // succeed. With 3 devices where one fails, it is skipped and the other
                            // two are fetched. If all 3 fail, the first two are skipped and the
                            // third is added as the error entry.
                            continue;
                        }

                        //Schalte Fehler an (falls Gerät keine Record Werten hat)
                        Logger.LogError("Error           : Got only {QueryDatapointsCount} of {Count} requested datapoint values", queryResult.QueryDatapoints.Count, datapointValueTypes.Count);

                        // Reached only once every device so far has failed, which happens at the
                        // last device.
                        queryResult.ErrorOccured = true;
                        // The singular message applies when the failure count is 1, which here
                        // means a single-device request; otherwise all collected names are listed.
                        queryResult.ErrorString = devicesToQueryFailedCounter == 1
                            ? "Das Gerät " + device.FriendlyName + " kann die benötigten Informationen für diese Anfrage nicht liefern. Bitte prüfen Sie die Schaltkanalbenennungen in Ihrer Homematic Konfiguration."
                            : "Keines der folgenden Geräte konnte die benötigten Informationen für diese Anfrage liefern. Bitte prüfen Sie die Schaltkanalbenennungen in Ihrer Homematic Konfiguration: " + string.Join(", ", devicesToQueryFailedList);

                        // This flag stops the batched fetch after the loop.
                        recGetHmValuesFailed = true;
                    }

                    // Error-marked entries from the required-types branch are also added here,
                    // alongside healthy ones.
                    queryResultList.Add(queryResult);
                }

                //Netzwerkanfrage für alle Geräte - Nicht erfolgreich!
                if (recGetHmValuesFailed)
                {
                    // This method does not fill RequestedDatapointValues on the healthy entries in
                    // this list.
                    return queryResultList;
                }

                //Netzwerkanfrage für alle Geräte - Erfolgreich!
                var values = await GetHomematicValues(
                    queryResultList
                        .SelectMany(qrl => qrl.QueryDatapoints.Select(q => q.Value))
                        .ToArray());

                //Mapping Anfrageergebnis und Geräte
                foreach (var queryResult in queryResultList)
                {
                    // The values used here come from one batched call made with the datapoint IDs
                    // of every entry. Its exceptions are handled by the catch blocks at the end of
                    // this method.
                    Logger.LogInformation("Device          : {FriendlyName}", queryResult.AlexaSmartHomeDevice.FriendlyName);

                    // Each entry gets a new map from datapoint type to raw value.
                    queryResult.RequestedDatapointValues = new Dictionary<OperationDatapointNameEnum, string>();

                    // The loop walks the (type, ISE ID) pairs chosen when the result was built.
                    foreach (var qd in queryResult.QueryDatapoints)
                    {
                        // The type becomes the key in RequestedDatapointValues.
                        var datapointValueType = qd.Key;
                        // The ISE ID is looked up in the fetched values by its string form.
                        var datapointValueIseId = qd.Value;

                        // A missing ID marks the current entry and ends the method at once,
                        // leaving any later entries unmapped.
                        if (!values.ContainsKey(datapointValueIseId.ToString()))
                        {
                            // Only the entry whose value was missing gets the error flag.
                            queryResult.ErrorOccured = true;
                            // The generic wording fits because the value could belong to any
                            // device in the batch.
                            queryResult.ErrorString = "Für diese Anfrage konnten nicht alle erforderlichen Werte von den Geräten abgefragt werden.";
                            // The partly mapped list is returned as it stands.
                            return queryResultList;
                        }

                        // The key is known to exist because of the check above.
                        var valuesValue = values[datapointValueIseId.ToString()];

                        // If a device exposes the same datapoint type twice, Add throws on the
                        // repeated key, and the general catch reports it.
                        queryResult.RequestedDatapointValues.Add(datapointValueType, valuesValue);

                        // Each fetched value is logged next to its datapoint type.
                        Logger.LogInformation("DatapointValue  : {DatapointName} = {DatapointValue}", datapointValueType, valuesValue);
                    }
                }

                // Every entry now has a value for each of its query datapoints.
                return queryResultList;
            }
            catch (HttpRequestException e)
            {
                // The whole result list is replaced by one error entry with no device or
                // datapoints set.
                Logger.LogError("Error           : HttpRequestException: {HeMessage}", e.Message);
                // Callers see only ErrorOccured and a generic message.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten" } };
            }
            catch (TaskCanceledException e)
            {
                // Only TaskCanceledException reaches this catch; other exceptions go to the
                // general one.
                Logger.LogError("Error           : TaskCanceledException (Timeout): {TkeMessage}", e.Message);
                // This entry carries the message saying the CCU did not answer in time.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber die Homematic Zentrale antwortet nicht innerhalb der erwarteten Zeit." } };
            }
            catch (Exception e)
            {
                // Exceptions from the batched fetch and mapping failures land here unless they are
                // an HttpRequestException or TaskCanceledException.
                Logger.LogError("Error           : UnhandledException: {EMessage}", e.Message);
                // Same single generic error entry as for request failures.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten" } };
            }
        }

        /// <summary>
        /// Requests the named master values for all devices in one call, with a 20-second timeout.
        /// It then builds one result per device returned, checks that each has every additional
        /// datapoint type, and, if all pass, fetches those datapoint values in one batch. Devices
        /// missing from the response get no entry and raise no error.
        /// </summary>
        public async Task<List<MasterValuesQueryResult>> GetDeviceMasterValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, List<string> masterValuenames, List<OperationDatapointNameEnum> additionalDatapointValueTypes)
        {
            //Konstruiere Anfrage
            var masterValuesUriParamDict = QueryHelpers.ParseQuery(MasterValuesUriBuilder.Query);

            //Zusammengesetzte ISE IDs
            var completeIseIdList = devicesToQuery
                .Select(dq => dq.Key.ToString())
                .ToArray()
                .Aggregate(string.Empty, (current, deviceId) => current + ((string.IsNullOrEmpty(current) ? "" : ",") + deviceId));

            //Zusammengesetzte Namen der angeforderten Masterwerte
            var completeNamesList = masterValuenames
                .Aggregate(string.Empty, (current, valueName) => current + ((string.IsNullOrEmpty(current) ? "" : ",") + valueName));

            // Device IDs are sent comma-joined, for example 101 and 102 become "101,102".
            masterValuesUriParamDict.Add("device_id", new StringValues(completeIseIdList));
            // The names go to the CCU in upper case.
            masterValuesUriParamDict.Add("requested_names", new StringValues(completeNamesList.ToUpper()));

            //Anfrage ohne Sitzungskennung für das Logging
            var logUriString = QueryHelpers.AddQueryString(MasterValuesUri.ToString(), masterValuesUriParamDict.ToSimpleDictionary());

            // Placing this above the log URL would put the session id into the logged request URI.
            if (!string.IsNullOrEmpty(ClientConfiguration.XmlApiAuthorization))
            {
                masterValuesUriParamDict.Add("sid", ClientConfiguration.XmlApiAuthorization);
            }

            // The real request differs from the logged one only by the sid parameter.
            var requestUriString = QueryHelpers.AddQueryString(MasterValuesUri.ToString(), masterValuesUriParamDict.ToSimpleDictionary());

            //Anfrageergebnis für alle abzufragenden Geräte.
            var queryResultList = new List<MasterValuesQueryResult>();

            // Query construction above this point runs outside the try, so its exceptions are not
            // converted into error results.
            try
            {
                // The 20-second timeout is set on this new client below, before the request is
                // sent.
                var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
                // The information log records the request URI, which has no sid.
                Logger.LogInformation("Action          : Get master and datapoint values of all requested devices");
                // Logs the request address, built without the session id.
                Logger.LogInformation("Homematic XMLApi: {RequestUri}", logUriString);

                //Setze Timeout des HTTP-Client
                httpClient.Timeout = TimeSpan.FromSeconds(20);

                //GET (CCU ohne Client Zertifikat)
                var responseMessage = await httpClient.GetAsync(requestUriString);
                //Prüfe auf erfolgreichen Request
                responseMessage.EnsureSuccessStatusCode();
                //Lese Antwort
                var responseStream = await responseMessage.Content.ReadAsStreamAsync();

                //Deserialisiere Stream (Antwort)
                var xmlSerializer = new XmlSerializer(typeof(MasterValueList));

                //Aktiviere Fehlermeldung (falls nicht alle Geräte erfolgreich abgefragt wurden).
                var recGetHmValuesFailed = false;

                //Lese und deserialisiere XML-Antwort
                Logger.LogInformation("Action          : Reading values");
                // The body is decoded as ISO-8859-1.
                using (var reader = new StreamReader(responseStream, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    // The loop runs over devices in the response, not over devicesToQuery. A
                    // missing or foreign-typed body produces no entries and no error.
                    if (xmlSerializer.Deserialize(reader) is MasterValueList mvl && mvl.MasterValueListDevices != null)
                    {
                        //Für jedes angefordert Gerät
                        foreach (var masterValueListDevice in mvl.MasterValueListDevices)
                        {
                            //Suche in allen angeforderten Geräten (Alex SmartHome) nach ISE ID
                            var deviceIseId = Convert.ToInt32(masterValueListDevice.IseId);
                            // A non-numeric IseId makes Convert.ToInt32 throw FormatException. A
                            // device absent from devicesToQuery makes the indexer throw
                            // KeyNotFoundException. Both end in the general catch.
                            var device = devicesToQuery[deviceIseId];

                            // As in the datapoint query, QueryDatapoints holds every channel pair
                            // whose type is among the additional types.
                            var queryResult = new MasterValuesQueryResult
                            {
                                //Homematic Gerät
                                AlexaSmartHomeDevice = device,

                                //Homematic ISE ID des Geräts
                                DeviceIseId = deviceIseId,

                                //Liste mit Masterwerten (leer)
                                MasterValues = new Dictionary<string, string>(),

                                //ISE IDs der abzufragenden Datenpunkte
                                QueryDatapoints = device.OperatableChannels
                                    .SelectMany(oc => oc.OperationDatapointIseIds
                                        .Where(ocdp => additionalDatapointValueTypes.Contains(ocdp.Key)))
                                    .ToList(),
                            };

                            //Besitzt Gerät nicht alle ISE Ids
                            if (queryResult.QueryDatapoints.Count != additionalDatapointValueTypes.Count)
                            {
                                //Schalte Fehler an (falls Gerät keine Record Werten hat)
                                Logger.LogError("Error           : Got only {QueryDatapointsCount} of {Count} requested datapoint values", queryResult.QueryDatapoints.Count, additionalDatapointValueTypes.Count);

                                // The entry keeps its master values and is still added to the
                                // list.
                                queryResult.ErrorOccured = true;
                                // The message names the device whose channels lack the additional
                                // datapoint types.
                                queryResult.ErrorString = "Das Gerät " + device.FriendlyName + " kann die benötigten Informationen für diese Anfrage nicht liefern. Bitte prüfen Sie die Schaltkanalbenennungen in Ihrer Homematic Konfiguration.";
                                // This flag suppresses the batched datapoint fetch for every
                                // device.
                                recGetHmValuesFailed = true;
                            }

                            //Für jede angeforderte Masterwert
                            foreach (var masterValuename in masterValuenames)
                            {
                                //Suche in allen Masterwerten des aktuellen Geräts nach dem angeforderten Namen
                                var masterValue = masterValueListDevice.MasterValues.FirstOrDefault(mv => mv.MasterValueName.Equals(masterValuename));

                                //Falls Masterwert verfügbar dann füge Name und Wert in der Anfrage hinzu
                                if (masterValue != null)
                                {
                                    // A name is added only if a returned master value matches it
                                    // exactly (ordinal, case-sensitive). Names not found are
                                    // skipped without an error, and a name listed twice in
                                    // masterValuenames makes Add throw.
                                    queryResult.MasterValues.Add(masterValue.MasterValueName, masterValue.MasterValueValue);
                                }
                            }

                            // Every device from the response is added, whether it passed the
                            // datapoint check or not.
                            queryResultList.Add(queryResult);
                        }
                    }
                }

                //Netzwerkanfrage für alle Geräte - Nicht erfolgreich!
                if (recGetHmValuesFailed)
                {
                    // Entries keep their master values, but this method does not fill their
                    // RequestedDatapointValues.
                    return queryResultList;
                }

                //Netzwerkanfrage für alle Geräte - Erfolgreich!
                //Nachdem alle Devices abgefragt wurdeb geht es weiter mit der Abfrage für den Schaltzustand.
                var values = await GetHomematicValues(
                    queryResultList
                        .SelectMany(qrl => qrl.QueryDatapoints.Select(q => q.Value)).ToArray());

                //Logging der MAsterwert und Datenpunkt Werte
                foreach (var queryResult in queryResultList)
                {
                    // The mapping below works like the datapoint query: one batched fetch, then
                    // per-entry lookup by ISE ID string.
                    Logger.LogInformation("Device          : {FriendlyName}", queryResult.AlexaSmartHomeDevice.FriendlyName);

                    //Logging der Masterwerte
                    foreach (var mv in queryResult.MasterValues)
                    {
                        // Only master values found in the response are logged.
                        Logger.LogInformation("MasterValue     : {Key} = {Value}", mv.Key, mv.Value);
                    }

                    // Each entry gets a new map from datapoint type to raw value.
                    queryResult.RequestedDatapointValues = new Dictionary<OperationDatapointNameEnum, string>();

                    // The loop walks the additional datapoint pairs chosen for this device.
                    foreach (var qd in queryResult.QueryDatapoints)
                    {
                        // The type becomes the key in RequestedDatapointValues.
                        var datapointValueType = qd.Key;
                        // The ISE ID is looked up by its string form.
                        var datapointValueIseId = qd.Value;

                        // A missing value flags this entry and returns right away, leaving later
                        // entries unmapped.
                        if (!values.ContainsKey(datapointValueIseId.ToString()))
                        {
                            // Only the current entry gets the error flag.
                            queryResult.ErrorOccured = true;
                            // The generic wording fits because the missing value could belong to
                            // any device in the batch.
                            queryResult.ErrorString = "Für diese Anfrage konnten nicht alle erforderlichen Werte von den Geräten abgefragt werden.";
                            // The partly mapped list is returned as it stands.
                            return queryResultList;
                        }

                        // The lookup succeeds because of the check above.
                        var valuesValue = values[datapointValueIseId.ToString()];

                        // A datapoint type present twice on one device makes Add throw, which ends
                        // in the general catch.
                        queryResult.RequestedDatapointValues.Add(datapointValueType, valuesValue);

                        // Each fetched value is logged next to its datapoint type.
                        Logger.LogInformation("DatapointValue  : {DatapointName} = {DatapointValue}", datapointValueType, valuesValue);
                    }
                }

                // Returns master values and datapoint values for every device the CCU answered
                // for.
                return queryResultList;
            }
            catch (HttpRequestException e)
            {
                // Request failures replace all results with one error entry that has no device.
                Logger.LogError("Error           : HttpRequestException: {HeMessage}", e.Message);
                // Callers get only ErrorOccured and a generic message.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten" } };
            }
            catch (TaskCanceledException e)
            {
                // A timeout of this request surfaces as TaskCanceledException.
                Logger.LogError("Error           : TaskCanceledException (Timeout): {TkeMessage}", e.Message);
                // The message says the CCU did not answer within the expected time.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber die Homematic Zentrale antwortet nicht innerhalb der erwarteten Zeit." } };
            }
            catch (Exception e)
            {
                // Also catches deserialization, conversion and lookup failures from the loop
                // above.
                Logger.LogError("Error           : UnhandledException: {EMessage}", e.Message);
                // Same single generic error entry as for request failures.
                return new List<MasterValuesQueryResult> { new() { ErrorOccured = true, ErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten" } };
            }
        }

        #endregion
    }
}
