/*
 * Represents one Alexa smart-home appliance backed by Homematic CCU channels, a system variable or
 * a program, and turns voice requests into CCU XML API calls. Operate runs a fixed sequence on a
 * shared DeviceAction: it reads current values, validates and stores the request parameters, and
 * computes relative values. A per-device-type routine then appends comma-separated datapoint ids
 * and values to an OperateOnDeviceResult, which is sent through statechange.cgi or runprogram.cgi.
 * For payload version "3" it reads back report properties, returns a confirmation string and fires
 * a delayed Alexa ChangeReport without awaiting it. OperateMultiple gathers the id/value lists of
 * several devices and sends them in one request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.HttpFilter;
using GaldaRel.Models;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.Controller;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.NetConfig;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.DependencyInjection.Attributes;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// Instances need an IServiceProvider and are configured fluently through ForDeviceType,
/// WithDisplayCategories and WithApplianceCategories. Properties with a JsonProperty name form the
/// serialized appliance. The JsonIgnore ones only steer discovery, scope checks and the Operate
/// pipeline.
/// </summary>
[AutoRegisterTransient]
public class AlexaSmartHomeDevice
{
    #region Properties

    /// <summary>
    /// When this list holds any entry, ToEndpoint reports it unchanged instead of asking the first
    /// channel's property attribute for capabilities.
    /// </summary>
    public List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> FixedCapabilities { get; set; } = new();

    #endregion Properties

    /// <summary>
    /// Builds the discovery endpoint from the appliance fields and a capability list. Returns null
    /// for a virtual heater or room group that ends up with no capabilities. Also returns null on
    /// any exception, which is logged with the name, device type, first channel and attribute, so
    /// the caller can drop this one device.
    /// </summary>
    public AlexaSmartHomeEndpoint? ToEndpoint(ILogger logger)
    {
        HomematicPropertyAttribute? tp = null;
        try
        {
            // The attribute comes from the device of the first operatable channel only; with no
            // channels it stays null and the fallback below yields an empty capability list.
            tp = OperatableChannels.FirstOrDefault()?.Device.DevicePropertyInfo.PropertyAttribute;

            // Capability source in priority order: the fixed list when non-empty, then the
            // attribute's capabilities computed over all operatable channels, then an empty list
            // when there is no attribute or it returns null.
            List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability>? caps = FixedCapabilities?.Any() == true
                                                                                           ? FixedCapabilities
                                                                                           : tp?.GetCapabilities(OperatableChannels) ?? new List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability>();

            // Only virtual group devices are suppressed when empty; any other device type still
            // yields an endpoint, even with zero capabilities.
            if (!caps.Any() && (IsVirtualHeaterGroupDevice || IsVirtualRoomGroupDevice))
            {
                return null;
            }

            AlexaSmartHomeEndpoint? alexaSmartHomeEndpoint = new()
                                                             {
                                                                 ApplianceId = ApplianceId,
                                                                 ManufacturerName = ManufacturerName,
                                                                 FriendlyName = FriendlyName,
                                                                 FriendlyDescription = FriendlyDescription,

                                                                 DisplayCategories = DisplayCategories.ToDisplayCategories(),

                                                                 Capabilities = caps
                                                             };
            return alexaSmartHomeEndpoint;
        }
        catch (Exception ex)
        {
            // tp is declared outside the try so the diagnostic text can still show the attribute
            // when the failure came after it was read; it prints empty when the lookup itself
            // failed.
            string str = $"{FriendlyName}: {AlexaSmartHomeDeviceType} OpChannel: {OperatableChannels.FirstOrDefault()} DevInfo: {tp}";
            logger.LogError(ex, "AlexaSmartHomeDevice.ToEndpoint-Exception ==> {Debug}", str);
            return null;
        }
    }

    #region Properties

    [JsonProperty("applianceId")]
    public string? ApplianceId { get; set; }

    [JsonProperty("manufacturerName")]
    public string? ManufacturerName { get; set; }

    [JsonProperty("modelName")]
    public string? ModelName { get; set; }

    [JsonProperty("version")]
    public string? Version { get; set; }

    [JsonProperty("friendlyName")]
    public string? FriendlyName { get; set; }

    [JsonProperty("friendlyDescription")]
    public string? FriendlyDescription { get; set; }

    [JsonProperty("isReachable")]
    public bool IsReachable { get; set; }

    /// <summary>
    /// Nothing in this class assigns it; ToString and LogDevice read it, so whoever builds the
    /// device has to set it first.
    /// </summary>
    [JsonProperty("actions")]
    public string[] Actions { get; set; } = default!;

    /// <summary>
    /// Serialized as applianceTypes but computed on each read from ApplianceCategories, so it
    /// reflects the list last given to WithApplianceCategories or the setter.
    /// </summary>
    [JsonProperty("applianceTypes")]
    public List<string> ReportableApplianceTypes
    {
        get { return ApplianceCategories.ToApplianceCategories(); }
    }

    #endregion Properties

    #region Properties

    [JsonIgnore]
    public string? VirtualGroupRoom { get; set; }

    /// <summary>
    /// ReportNewValuesAfterAction branches on this: None reports from the first operatable channel
    /// alone, while any other value aggregates report properties over every operatable channel.
    /// </summary>
    [JsonIgnore]
    public VirtualGroupTypeEnum VirtualGroupType { get; set; }

    /// <summary>
    /// Only ForDeviceType assigns this; OperateOnDevice dispatches on it to pick the routine that
    /// builds the CCU request.
    /// </summary>
    [JsonIgnore]
    public AlexaSmartHomeDeviceTypeEnum AlexaSmartHomeDeviceType { get; private set; }

    [JsonIgnore]
    public ThermostateDeviceTypeEnum ThermostateDeviceType { get; set; }

    [JsonIgnore]
    public bool ExposeToAlexa { get; set; }

    /// <summary>
    /// Sent as program_id to runprogram.cgi when the device type is ProgramDevice.
    /// </summary>
    [JsonIgnore]
    public int ProgramId { get; set; }

    /// <summary>
    /// ToEndpoint returns no endpoint for a device flagged as virtual heater group or virtual room
    /// group when no capabilities were found.
    /// </summary>
    [JsonIgnore]
    public bool IsVirtualHeaterGroupDevice { get; set; }

    [JsonIgnore]
    public bool IsVirtualRoomGroupDevice { get; set; }

    [JsonIgnore]
    public bool IsHeaterBoostDevice { get; set; }

    [JsonIgnore]
    public bool Hide { get; set; }

    [JsonIgnore]
    public bool IsSystemVariable { get; set; }

    /// <summary>
    /// Datapoint id written by SetSystemVariable and by the ControlSysvarDevice routine; its
    /// decimal string becomes the only entry of AllIseIds.
    /// </summary>
    [JsonIgnore]
    public int SystemVariableIseId { get; set; }

    /// <summary>
    /// When true, GetOldValues and GetOldValue skip the CCU read and CalculateNewValues leaves
    /// values untouched. OperateOnHomematicAsync then derives the value to write from matching
    /// control-variable rules instead of using AllIseValues directly.
    /// </summary>
    [JsonIgnore]
    public bool IsControllableVariable { get; set; }

    [JsonIgnore]
    public bool IsDoorbellEventSource { get; set; }

    [JsonIgnore]
    public List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories { get; set; } = default!;

    [JsonIgnore]
    public List<AlexaSmartHomeApplianceCategory> ApplianceCategories { get; set; } = default!;

    [JsonIgnore]
    public int DeviceIseId { get; set; }

    [JsonIgnore]
    public int ChannelIseId { get; set; }

    /// <summary>
    /// Case-insensitive set as initialized, used by the program and system-variable scope checks;
    /// SameScope copies it into lists first, so the comparison there is case-sensitive.
    /// </summary>
    [JsonIgnore]
    public HashSet<string> Scopes { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [JsonIgnore]
    public IEnumerable<string> Rooms { get; set; } = Enumerable.Empty<string>();

    [JsonIgnore]
    public IEnumerable<string> Trades { get; set; } = Enumerable.Empty<string>();

    /// <summary>
    /// Order matters: the first channel supplies the property attribute for endpoints, reporting
    /// and colour conversion, while the real-device and Hue routines iterate all of them.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<OperatableChannel> OperatableChannels { get; set; } = Enumerable.Empty<OperatableChannel>();

    #endregion Properties

    #region Methods

    /// <summary>
    /// Multi-line summary for logs with labels padded to one column width, followed by a blank
    /// line.
    /// </summary>
    public override string ToString()
    {
        string originalResult =
            $"ApplianceId : {ApplianceId}{Environment.NewLine}Manufacturer: {ManufacturerName}{Environment.NewLine}Model       : {ModelName}{Environment.NewLine}Version     : {Version}{Environment.NewLine}Name        : {FriendlyName}{Environment.NewLine}Description : {FriendlyDescription}{Environment.NewLine}Reachable   : {IsReachable}{Environment.NewLine}Actions     : {Actions}{Environment.NewLine}{Environment.NewLine}";
        return originalResult;
    }

    /// <summary>
    /// Issues a GET and reports only whether the status code is in the 2xx range; the response body
    /// is not read.
    /// </summary>
    private async Task<bool> ProcessUrlAsync(string url, HttpClient client)
    {
        HttpResponseMessage result = await client.GetAsync(url);
        return result.IsSuccessStatusCode;
    }

    /// <summary>
    /// Runs a full CCU device discovery for the gateway's user and logs it into a client log of the
    /// debug category for device discovery. In simulate mode only a warning is written. Exceptions
    /// from the discovery propagate to the caller.
    /// </summary>
    private async Task DiscoverHomematic(IGaldaRelClientLog clientLog, DeviceAction parameter)
    {
        ILogger logger = parameter.Logger;
        ICcuGateway gateway = parameter.Gateway;
        logger.LogTrace("Discovering devices in background...");

        if (!parameter.SimulateOnly)
        {
            IGaldaRelClientLogger headerIndex = clientLog.CreateClientLogger(gateway.ClientConfiguration.Username, LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery);
            DeviceConfigStreams deviceConfigStreams = await gateway.DiscoverDevices(headerIndex);
        }
        else
        {
            logger.LogWarning("This operation was simulated only!!!");
        }

        logger.LogTrace("Device Discovery in background finished");
    }

    /// <summary>
    /// Sends AllIseIds/AllIseValues to statechange.cgi as one request and mirrors the sent values
    /// into the gateway's cached state list. Additional device actions on the DeviceAction override
    /// entries with the same id and are appended. Failures are not thrown; they become a German
    /// user message in OperationErrorString.
    /// </summary>
    private async Task ControlHomematicAsync(IHttpClientFactory httpClientFactory, DeviceAction parameter, OperateOnDeviceResult operateOnDeviceResult)
    {
        // Null lists become empty strings; splitting an empty string yields one empty entry, which
        // the filter below removes.
        string allIseIdsString = operateOnDeviceResult.AllIseIds ?? "";
        string allIseValues = operateOnDeviceResult.AllIseValues ?? "";
        string[] allIseIds = allIseIdsString.Split(",");
        string[] allIseValueArray = allIseValues.Split(",");

        // Any main entry whose id equals an additional action's id is blanked in both arrays, so
        // the additional action's value wins. Example: ids 101,102 with values 1,0 and an
        // additional action 102=0.5 end up as ids 101,102 and values 1,0.5.
        foreach (AdditionalDeviceAction additionalDeviceAction in parameter.AdditionalDeviceActions)
        {
            for (int i = 0; i < allIseIds.Length; i++)
            {
                if (allIseIds[i] == additionalDeviceAction.IseId.ToString())
                {
                    allIseIds[i] = "";
                    allIseValueArray[i] = "";
                }
            }
        }

        List<string> allIseIdList = allIseIds.Where(i => !string.IsNullOrEmpty(i)).ToList();
        allIseIdList.AddRange(parameter.AdditionalDeviceActions.Select(i => i.IseId.ToString()));

        // Values are kept by position: a value survives when its id survived, and values beyond
        // the last id are kept unchanged, so ids and values stay aligned after the removal.
        List<string> allIseValueList = allIseValueArray.Where((v, idx) => idx >= allIseIds.Length || !string.IsNullOrEmpty(allIseIds[idx])).ToList();
        allIseValueList.AddRange(parameter.AdditionalDeviceActions.Select(i => i.IseValue));

        allIseIdsString = string.Join(",", allIseIdList);
        allIseValues = string.Join(",", allIseValueList);

        // With nothing left to send it returns before clearing OperationErrorString, so a message
        // set earlier remains visible to the caller.
        if (string.IsNullOrEmpty(allIseIdsString))
        {
            return;
        }

        ILogger logger = parameter.Logger;
        Uri homematicBaseUri = parameter.Gateway.ClientConfiguration.HomematicXmlApiUri;
        bool simulateOnly = parameter.SimulateOnly;
        // Cleared here so that a non-empty string after the call means this request failed.
        operateOnDeviceResult.OperationErrorString = string.Empty;

        HttpClient request = httpClientFactory.CreateClient("TrustedCCU");
        // Caps buffered response content at 1,000,000 bytes.
        request.MaxResponseContentBufferSize = 1000000;

        try
        {
            // A request taking longer than 7 seconds is cancelled and surfaces as
            // TaskCanceledException, which is mapped below to the did-not-answer-in-time message.
            request.Timeout = TimeSpan.FromSeconds(7);

            // Resolved with standard relative-URI rules: the path is appended after the base
            // path's last slash, so a base without a trailing slash loses its last segment.
            Uri bUri = new(homematicBaseUri, "addons/xmlapi/statechange.cgi");
            UriBuilder bCcuUriBuilder = new(bUri);
            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(bCcuUriBuilder.Query);
            // ise_id and new_value are parallel comma lists; the n-th value is written to the n-th
            // id, so no single value may contain a comma.
            query.Add("ise_id", new StringValues(allIseIdsString));
            query.Add("new_value", new StringValues(allIseValues));

            // The session id is only added when one is configured.
            if (!string.IsNullOrEmpty(parameter.Gateway.ClientConfiguration.XmlApiAuthorization))
            {
                query.Add("sid", parameter.Gateway.ClientConfiguration.XmlApiAuthorization);
            }

            string modifiedStateChangeUri = QueryHelpers.AddQueryString(bUri.ToString(), query.ToSimpleDictionary());
            // A second rendering of the same URL without sid, used only for logging so the session
            // id does not reach the log.
            string loggableStateChangeUri = QueryHelpers.AddQueryString(bUri.ToString(), query.Where(q => q.Key != "sid"));
            logger.LogDebug("Homematic-URL     : {StateChangeRequestUri}", loggableStateChangeUri);

            // Simulate mode sends nothing, updates no cached state and only logs a warning.
            if (!simulateOnly)
            {
                HttpResponseMessage requestStateChangeResult = await request.GetAsync(modifiedStateChangeUri);

                // A non-2xx answer sets the error message but does not return; the state-list
                // update below still runs.
                if (!requestStateChangeResult.IsSuccessStatusCode)
                {
                    operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale hat einen Fehler gemeldet.";
                    logger.LogError(
                        "Request was not successfully. Statuscode: {ResultStatusCode}/{ResultReasonPhrase}",
                        requestStateChangeResult.StatusCode, requestStateChangeResult.ReasonPhrase);
                }

                // Re-splitting the joined strings pairs ids and values by index. If fewer values
                // than ids arrive, the index overflow is caught by the generic handler and
                // reported with the general communication message.
                string[] iseIds = allIseIdsString.Split(",");
                string[] iseValues = allIseValues.Split(",");

                for (int i = 0; i < iseIds.Length; i++)
                {
                    // Writes each sent value into the gateway's state list for the user, so later
                    // cache reads reflect the change before the CCU reports it.
                    parameter.Gateway.DeviceStateList.UpdateDatapointValue(parameter.Gateway.ClientConfiguration.Username,
                                                                           iseIds[i],
                                                                           iseValues[i]);
                }

                return;
            }

            logger.LogWarning("Result            : This operation was simulated only!!!");
        }
        catch (HttpRequestException ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale konnte nicht erreicht werden.";
            logger.LogError("Result            : Request was not successfully. HttpRequestException: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (TaskCanceledException ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale antwortete nicht rechtzeitig.";
            logger.LogError("Result            : Request was not successfully. Timeout occured: {TkeMessage}/{TkeStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (Exception ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Während der Kommunikation mit der Homematic Zentrale ist ein Fehler aufgetreten.";
            logger.LogError("Result            : Request was not successfully. Unhandled exception: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Starts a CCU program through runprogram.cgi with AllIseIds as program_id and a 20-second
    /// timeout. Unlike ControlHomematicAsync, it neither clears OperationErrorString first nor
    /// updates the state list; Operate clears the string before calling it.
    /// </summary>
    private async Task ExecuteProgramHomematicAsync(IHttpClientFactory httpClientFactory, DeviceAction parameter, OperateOnDeviceResult operateOnDeviceResult)
    {
        Uri homematicBaseUri = parameter.Gateway.ClientConfiguration.HomematicXmlApiUri;
        ILogger logger = parameter.Logger;
        // For program devices this holds ProgramId as a decimal string, set by
        // OperateOnDevice_ProgramDevice.
        string allIseIds = operateOnDeviceResult.AllIseIds;
        bool simulateOnly = parameter.SimulateOnly;

        HttpClient request = httpClientFactory.CreateClient("TrustedCCU");
        request.MaxResponseContentBufferSize = 1000000;

        try
        {
            request.Timeout = TimeSpan.FromSeconds(20);

            Uri bUri = new(homematicBaseUri, "addons/xmlapi/runprogram.cgi");
            UriBuilder bCcuUriBuilder = new(bUri);
            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(bCcuUriBuilder.Query);
            query.Add("program_id", new StringValues(allIseIds));

            if (!string.IsNullOrEmpty(parameter.Gateway.ClientConfiguration.XmlApiAuthorization))
            {
                query.Add("sid", parameter.Gateway.ClientConfiguration.XmlApiAuthorization);
            }

            string modifiedExecuteProgramUri = QueryHelpers.AddQueryString(bUri.ToString(), query.ToSimpleDictionary());
            string loggableExecuteProgramUri = QueryHelpers.AddQueryString(bUri.ToString(), query.Where(q => q.Key != "sid"));

            logger.LogTrace("Action   : {ExecuteProgramRequestUri}", loggableExecuteProgramUri);

            if (!simulateOnly)
            {
                HttpResponseMessage requestStateChangeResult = await request.GetAsync(modifiedExecuteProgramUri);

                // A non-2xx status only sets the error message; nothing else depends on the
                // response.
                if (!requestStateChangeResult.IsSuccessStatusCode)
                {
                    operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale hat einen Fehler gemeldet.";
                    logger.LogError(
                        "Request was not successfully. Statuscode: {ResultStatusCode}/{ResultReasonPhrase}",
                        requestStateChangeResult.StatusCode, requestStateChangeResult.ReasonPhrase);
                }
            }
            else
            {
                logger.LogWarning("This operation was simulated only!!!");
            }
        }
        catch (HttpRequestException ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale konnte nicht erreicht werden.";
            logger.LogError("Request was not successfully. HttpRequestException: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (TaskCanceledException ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die Homematic Zentrale antwortete nicht rechtzeitig.";
            logger.LogError("Request was not successfully. Timeout occured: {TkeMessage}/{TkeStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (Exception ex)
        {
            operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber es ist ein Fehler aufgetreten. Während der Kommunikation mit der Homematic Zentrale ist ein Fehler aufgetreten.";
            logger.LogError("Request was not successfully. Unhandled exception: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Convenience overload that takes the result code and the out-of-range bounds from an
    /// OperateOnDeviceResult.
    /// </summary>
    private string GetDeviceActionErrorResult(OperateOnDeviceResult result, AlexaRequestValues? requestValues, IEnumerable<ReportProperty> reportProperties)
    {
        return GetDeviceActionErrorResult(result.Result, requestValues, reportProperties, result.ErrorMinimumValue, result.ErrorMaximumValue);
    }

    /// <summary>
    /// Maps a result code to an Alexa response string. None yields an empty string, which callers
    /// treat as no error, and any code not listed falls back to DriverInternalError. The bounds are
    /// only used by ValueOutOfRange and default to 0.
    /// </summary>
    private string GetDeviceActionErrorResult(DeviceActionResultEnum result, AlexaRequestValues? requestValues, IEnumerable<ReportProperty> reportProperties, decimal minValue = 0, decimal maxValue = 0)
    {
        string requestResult = result switch
                               {
                                   DeviceActionResultEnum.None => string.Empty,
                                   DeviceActionResultEnum.UnsupportedTargetSetting => AlexaConnectedHomeResult.UnsupportedTargetSettingError(requestValues),
                                   DeviceActionResultEnum.BridgeOfflineError => AlexaConnectedHomeResult.BridgeOfflineError(requestValues),
                                   DeviceActionResultEnum.DriverInternalError => AlexaConnectedHomeResult.DriverInternalError(requestValues),
                                   DeviceActionResultEnum.TurnOnConfirmation => AlexaConnectedHomeResult.TurnOnConfirmation(reportProperties, requestValues),
                                   DeviceActionResultEnum.UnsupportedTarget => AlexaConnectedHomeResult.UnsupportedTargetError(requestValues),
                                   DeviceActionResultEnum.UnsupportedOperation => AlexaConnectedHomeResult.UnsupportedOperationError(requestValues),
                                   DeviceActionResultEnum.ValueOutOfRange => AlexaConnectedHomeResult.ValueOutOfRangeError(minValue, maxValue, requestValues)
                                 , _ => AlexaConnectedHomeResult.DriverInternalError(requestValues)
                               };
        return requestResult;
    }

    /// <summary>
    /// Executes the CCU side chosen by OperateOnDevice: a system variable write, datapoint values
    /// or a program. Any other HomematicAction value passes through the switch without sending a
    /// request. Results come back through operateOnDeviceResult.
    /// </summary>
    private async Task OperateOnHomematicAsync(
        IHttpClientFactory httpClientFactory, DeviceAction parameter, OperateOnDeviceResult operateOnDeviceResult, IEnumerable<ConfigurationControlVariablesOption> controlVariables)
    {
        switch (operateOnDeviceResult.HomematicAction)
        {
            case OperateOnDeviceActionEnum.SetHomematicSystemVariable:

                // Controllable variables pick the value to write from configured rules; other
                // system variables send AllIseValues unchanged.
                if (IsControllableVariable)
                {
                    HomematicDeviceActionEnum requestedAction = parameter.HomematicDeviceAction;

                    // The first request parameter as text; a null or empty parameter array gives
                    // an empty string, which the Null modifier matches.
                    string modifyingValue = parameter.Parameters == null ? string.Empty :
                                            parameter.Parameters.Length == 0 ? string.Empty : $"{parameter.Parameters[0]}";

                    // Only whole numbers count as numeric: '30' parses, '21.5' does not, and the
                    // comparison modifiers below then abort with UnsupportedOperation.
                    bool parameterValueIsNumeric = int.TryParse(modifyingValue, out int modifyingValueAsInt);

                    // A rule belongs to this appliance when 'HCCSV_' + its IseId + '@' + its
                    // ApplianceIdText equals ApplianceId ignoring case, e.g. IseId 1234 and text
                    // kitchen give HCCSV_1234@kitchen. It must also name the requested action as
                    // CommandRequest, again ignoring case.
                    List<ConfigurationControlVariablesOption> algorithms = controlVariables
                        .Where(cv => $"HCCSV_{cv.IseId}@{cv.ApplianceIdText}".Equals(ApplianceId, StringComparison.OrdinalIgnoreCase))
                        .Where(av => av.CommandRequest.Equals($"{requestedAction}", StringComparison.OrdinalIgnoreCase)).ToList();

                    ConfigurationControlVariablesOption? selectedAlgortihm = null;

                    // Having no rules only logs here; the empty loop leaves selectedAlgortihm null
                    // and the not-found branch below answers.
                    if (!algorithms.Any())
                    {
                        Logger.LogWarning("No control variable found for appliance id of '{ApplianceId}'", ApplianceId);
                    }

                    // Rules are tried by ascending Sequence, and the first whose condition holds
                    // is used; the check at the loop top stops once one is chosen. Some rules
                    // abort the whole call even when a later rule would have matched: one with an
                    // unparsable or Invalid modifier, or a numeric comparison on non-numeric
                    // input.
                    foreach (ConfigurationControlVariablesOption algorithm in algorithms.OrderBy(v => v.Sequence))
                    {
                        if (selectedAlgortihm != null)
                        {
                            break;
                        }

                        string algorithmParameterValue = algorithm.CommandRequestParameter;
                        bool algParameterValueIsNumeric = int.TryParse(algorithmParameterValue, out int algParameterValueAsInt);

                        // Modifier names are parsed ignoring case; an unknown name ends the call
                        // with UnsupportedOperation and no error message.
                        if (!Enum.TryParse(algorithm.CommandRequestParameterModifier, true, out AlexaCommandRequestParameterModifierEnum algorithmModifier))
                        {
                            operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                            return;
                        }

                        switch (algorithmModifier)
                        {
                            case AlexaCommandRequestParameterModifierEnum.Invalid:
                                operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                return;

                            case AlexaCommandRequestParameterModifierEnum.Equal:
                                if (modifyingValue.Equals(algorithmParameterValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.NotEqual:
                                if (!modifyingValue.Equals(algorithmParameterValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            // Greater, GreaterOrEqual, Less and LessOrEqual compare as integers
                            // and need both the request parameter and the rule parameter to be
                            // whole numbers. Example: parameter 30 against Greater 25 selects the
                            // rule; against Less 25 it does not.
                            case AlexaCommandRequestParameterModifierEnum.Greater:
                                if (!(parameterValueIsNumeric && algParameterValueIsNumeric))
                                {
                                    operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                    return;
                                }

                                if (modifyingValueAsInt > algParameterValueAsInt)
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.GreaterOrEqual:
                                if (!(parameterValueIsNumeric && algParameterValueIsNumeric))
                                {
                                    operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                    return;
                                }

                                if (modifyingValueAsInt >= algParameterValueAsInt)
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.Less:
                                if (!(parameterValueIsNumeric && algParameterValueIsNumeric))
                                {
                                    operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                    return;
                                }

                                if (modifyingValueAsInt < algParameterValueAsInt)
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.LessOrEqual:
                                if (!(parameterValueIsNumeric && algParameterValueIsNumeric))
                                {
                                    operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                    return;
                                }

                                if (modifyingValueAsInt <= algParameterValueAsInt)
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            // Null matches a missing or empty parameter, NotNull any non-empty
                            // one, and Always every request, so an Always rule with the highest
                            // Sequence acts as a fallback.
                            case AlexaCommandRequestParameterModifierEnum.Null:
                                if (string.IsNullOrEmpty(modifyingValue))
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.NotNull:
                                if (!string.IsNullOrEmpty(modifyingValue))
                                {
                                    selectedAlgortihm = algorithm;
                                }

                                break;

                            case AlexaCommandRequestParameterModifierEnum.Always:
                                selectedAlgortihm = algorithm;
                                break;

                            default:
                                operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                                return;
                        }
                    }

                    // No rule matched: besides the result code, the German not-found message is
                    // set, which Operate checks to return an error response.
                    if (selectedAlgortihm == null)
                    {
                        Logger.LogWarning("Unable to identify system variable for setting a value for appliance id of '{ApplianceId}' for requested action of '{RequestedAction}' and parameter value of '{ParameterValue}'",
                                          ApplianceId, requestedAction, modifyingValue);
                        operateOnDeviceResult.Result = DeviceActionResultEnum.UnsupportedOperation;
                        operateOnDeviceResult.OperationErrorString = "Es tut mir leid, aber ich konnte die gewünschte Systemvariable nicht finden";
                        return;
                    }

                    // Builds the value from SetValueExpression. An empty expression, or exactly
                    // $Null ignoring case and surrounding blanks, writes an empty value. Otherwise
                    // $Parameter is replaced by the request text, or $Parameter% by the number
                    // divided by 100 with two decimals, and any remaining $Null tokens are
                    // removed.
                    string valueExpression = selectedAlgortihm.SetValueExpression;
                    string valueToSet = string.Empty;

                    if (!string.IsNullOrEmpty(valueExpression))
                    {
                        valueToSet = valueExpression;

                        if (valueToSet.Trim().Equals("$Null", StringComparison.OrdinalIgnoreCase))
                        {
                            valueToSet = string.Empty;
                        }
                        else
                        {
                            string parameterReplacementString = "$Parameter";
                            string parameterReplacementValue = modifyingValue;

                            // Example: the expression '$Parameter%' with parameter 75 gives
                            // '0.75'; with a non-numeric parameter the raw text replaces
                            // $Parameter%. Only one of the two placeholder forms is replaced per
                            // call.
                            if (valueToSet.Contains("$Parameter%", StringComparison.OrdinalIgnoreCase))
                            {
                                parameterReplacementString = "$Parameter%";
                                if (parameterValueIsNumeric)
                                {
                                    parameterReplacementValue = ((decimal) modifyingValueAsInt / 100).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }

                            valueToSet = valueToSet.Replace(parameterReplacementString, parameterReplacementValue, StringComparison.OrdinalIgnoreCase);
                            valueToSet = valueToSet.Replace("$Null", "", StringComparison.OrdinalIgnoreCase);
                        }
                    }

                    // Only the value is replaced; AllIseIds already holds SystemVariableIseId from
                    // OperateOnDevice_ControllableSysvarDevice or SetSystemVariable.
                    operateOnDeviceResult.AllIseValues = valueToSet;
                    await ControlHomematicAsync(httpClientFactory, parameter, operateOnDeviceResult);
                }
                else
                {
                    await ControlHomematicAsync(httpClientFactory, parameter, operateOnDeviceResult);
                }

                break;

            case OperateOnDeviceActionEnum.SetHomematicDatapointValues:
                await ControlHomematicAsync(httpClientFactory, parameter, operateOnDeviceResult);
                break;

            case OperateOnDeviceActionEnum.ExecuteHomematicProgram:
                await ExecuteProgramHomematicAsync(httpClientFactory, parameter, operateOnDeviceResult);
                break;
        }
    }

    /// <summary>
    /// Chooses the Alexa confirmation for a successfully executed request. Temperature
    /// confirmations get the old value read by GetOldValue and the new value text; percentage and
    /// range confirmations also get the DeviceAction and old value. A plain ToggleRequest throws,
    /// which Operate's handler turns into DriverInternalError; unknown requests log and answer
    /// DriverInternalError.
    /// </summary>
    private string DefaultOperateResult(ICcuGateway gateway, DeviceAction deviceAction, DeviceActionOldValue oldValueResult, IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
    {
        ILogger logger = deviceAction.Logger;

        switch (deviceAction.DeviceActionRequest)
        {
            case HomematicDeviceActionRequestEnum.SetThermostatModeRequest:
                logger.LogInformation("Result            : All done. Sending SetThermostatModeConfirmation back");
                return AlexaConnectedHomeResult.SetThermostateModeConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.SetModeRequest:
                logger.LogInformation("Result            : All done. Sending SetModeConfirmation back");
                return AlexaConnectedHomeResult.SetModeConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.ToggleRequest:
                throw new InvalidOperationException("Specific toggle request needed here");

            case HomematicDeviceActionRequestEnum.TurnOnToggleRequest:
                logger.LogInformation("Result            : All done. Sending SetModeConfirmation back");
                return AlexaConnectedHomeResult.SetTurnOnToggleConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.TurnOffToggleRequest:
                logger.LogInformation("Result            : All done. Sending SetModeConfirmation back");
                return AlexaConnectedHomeResult.SetTurnOffToggleConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
                logger.LogInformation("Result            : All done. Sending ChannelResponse back");
                return AlexaConnectedHomeResult.ChangeChannelConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.QueryStateRequest:
                logger.LogInformation("Result            : All done. Sending StateResponse back");
                return AlexaConnectedHomeResult.QueryStateConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.TurnOnRequest:
                logger.LogInformation("Result            : All done. Sending TurnOnConfirmation back");
                return AlexaConnectedHomeResult.TurnOnConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.TurnOffRequest:
                logger.LogInformation("Result            : All done. Sending TurnOffConfirmation back");
                return AlexaConnectedHomeResult.TurnOffConfirmation(reportProperties, requestValues);

            case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
                logger.LogInformation("Result            : All done. Sending SetTargetTemperatureConfirmation back");
                return AlexaConnectedHomeResult.SetTargetTemperatureConfirmation(oldValueResult.OldValue, deviceAction.NewValue, requestValues, reportProperties);

            case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
                logger.LogInformation("Result            : All done. Sending IncrementTargetTemperatureConfirmation back");
                return AlexaConnectedHomeResult.IncrementTargetTemperatureConfirmation(oldValueResult.OldValue, deviceAction.NewValue, requestValues, reportProperties);

            case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                logger.LogInformation("Result            : All done. Sending DecrementTargetTemperatureConfirmation back");
                return AlexaConnectedHomeResult.DecrementTargetTemperatureConfirmation(oldValueResult.OldValue, deviceAction.NewValue, requestValues, reportProperties);

            case HomematicDeviceActionRequestEnum.SetPercentageRequest:
                logger.LogInformation("Result            : All done. Sending SetPercentageConfirmation back");
                string result = AlexaConnectedHomeResult.SetPercentageConfirmation(logger, gateway, requestValues, reportProperties, deviceAction, oldValueResult);
                return result;

            case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                logger.LogInformation("Result            : All done. Sending SetColorTemperatureConfirmation back");
                return AlexaConnectedHomeResult.SetColorTemperatureConfirmation(requestValues, reportProperties);

            case HomematicDeviceActionRequestEnum.SetColorRequest:
                logger.LogInformation("Result            : All done. Sending SetColorConfirmation back");
                return AlexaConnectedHomeResult.SetColorConfirmation(requestValues, reportProperties);

            case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
                logger.LogInformation("Result            : All done. Sending IncrementPercentageConfirmation back");
                return AlexaConnectedHomeResult.IncrementPercentageConfirmation(logger, requestValues, reportProperties, deviceAction, oldValueResult);

            case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
                logger.LogInformation("Result            : All done. Sending DecrementPercentageConfirmation back");
                return AlexaConnectedHomeResult.DecrementPercentageConfirmation(logger, requestValues, reportProperties, deviceAction, oldValueResult);

            case HomematicDeviceActionRequestEnum.SetRangeValueRequest:
                logger.LogInformation("Result            : All done. Sending SetRangeConfirmation back");
                string result1 = AlexaConnectedHomeResult.SetRangeConfirmation(logger, requestValues, reportProperties, deviceAction, oldValueResult);
                return result1;

            case HomematicDeviceActionRequestEnum.IncrementRangeValueRequest:
                logger.LogInformation("Result            : All done. Sending IncrementPercentageConfirmation back");
                return AlexaConnectedHomeResult.IncrementRangeConfirmation(logger, requestValues, reportProperties, deviceAction, oldValueResult);

            case HomematicDeviceActionRequestEnum.DecrementRangeValueRequest:
                logger.LogInformation("Result            : All done. Sending DecrementPercentageConfirmation back");
                return AlexaConnectedHomeResult.DecrementRangeConfirmation(logger, requestValues, reportProperties, deviceAction, oldValueResult);

            default:
                logger.LogError("Result            : Error. Unexpected DeviceAction: '{DeviceAction}'", deviceAction.DeviceActionRequest);
                return AlexaConnectedHomeResult.DriverInternalError(requestValues);
        }
    }

    /// <summary>
    /// Sends the merged lists of OperateMultiple with no control-variable rules and returns
    /// OperationErrorString; an empty string means success.
    /// </summary>
    private async Task<string> FinishOperateMultiple(IHttpClientFactory httpClientFactory, DeviceAction parameter, OperateOnDeviceResult operateResult)
    {
        await OperateOnHomematicAsync(httpClientFactory, parameter, operateResult, Enumerable.Empty<ConfigurationControlVariablesOption>());
        return operateResult.OperationErrorString;
    }

    /// <summary>
    /// Pushes a ChangeReport to Alexa for each account connected to the user, carrying every
    /// reported property in one payload. Does nothing without an endpoint id or without properties.
    /// </summary>
    private async Task SendChangeReportForDeviceAction(string username, string? applianceId, List<ReportProperty>? propertiesToReport)
    {
        if (string.IsNullOrEmpty(applianceId) || propertiesToReport == null || !propertiesToReport.Any())
        {
            return;
        }

        // Fire alexa event
        // Required to send event/context changes to Alexa
        // Can only send one event ... so send all property changes here
        IAlexaEventGateway alexaEventGateway = ServiceProvider.GetRequiredService<IAlexaEventGateway>();
        List<DALDANEX.Amazon.Alexa.Models.Events.AlexaResponseReportProperties> changedProperties = new();

        foreach (ReportProperty modifiedProperties in propertiesToReport)
        {
            // Every sample time uses the sortable pattern plus '.00Z', so fractions of a second
            // are always zero and the time is marked as UTC.
            changedProperties.Add(new DALDANEX.Amazon.Alexa.Models.Events.AlexaResponseReportProperties
                                  {
                                      PropertyNamespace = modifiedProperties.AlexaInterface.AlexaApiValue(),
                                      PropertyName = modifiedProperties.PropertyName,
                                      PropertyValue = modifiedProperties.ValueToReport,
                                      TimeOfSample = DateTime.UtcNow.ToString("s") + ".00Z",
                                      UncertaintyInMilliseconds = 0,
                                      Instance = modifiedProperties.Instance
                                  });
        }

        // One event goes out per connected account id; no accounts means nothing is sent.
        IEnumerable<int> senderIds = alexaEventGateway.ConnectedAccountIdsOfEventReceiver(username);

        foreach (int senderId in senderIds)
        {
            ISendAlexaGatewayEvent alexaEvent = ServiceProvider.NewAlexaGatewayEvent(AlexaEventGatewayEventType.ChangeReport).For(username, senderId).OfApplianceId(applianceId)
                                                               .WithContext(new List<DALDANEX.Amazon.Alexa.Models.Events.AlexaResponseReportProperties>
                                                                            {
                                                                                new()
                                                                                {
                                                                                    // The event context always reports connectivity OK,
                                                                                    // independent of the changed properties.
                                                                                    PropertyNamespace = AlexaSmartHomeInterface.ConnectivityInterface.AlexaApiValue(),
                                                                                    PropertyName = "connectivity",
                                                                                    PropertyValue = "OK",
                                                                                    TimeOfSample = DateTime.UtcNow.ToString("s") + ".00Z",
                                                                                    UncertaintyInMilliseconds = 0
                                                                                }
                                                                            })
                                                               .WithPayload(AlexaEventCauseType.DeviceInteraction, changedProperties);

            await alexaEventGateway.SendEventAsync(false, alexaEvent);
        }
    }

    /// <summary>
    /// Runs one request against this device through the full pipeline and always returns a response
    /// string. With collectValuesOnly it instead returns the collected id/value lists without
    /// contacting the CCU. Any stage can stop the run with an error response; a metric is recorded
    /// per stage and logged in the finally block on every exit.
    /// </summary>
    private async Task<OperateResult> Operate(IGaldaRelClientLog clientLog, IHttpClientFactory httpClientFactory, ICcuGateway gateway, HomematicDeviceActionRequestEnum deviceActionRequest, string instance, bool simulateOnly, string? requestedScope,
                                              bool includeEmptyScopeChannelsForMasterUser, bool collectValuesOnly, IEnumerable<ConfigurationControlVariablesOption> controlVariables, AlexaRequestValues? requestValues, object[] parameters)
    {
        ILogger logger = gateway.Logger;
        Guid requestId = Guid.NewGuid();
        HandleLambdaMetric metric = HandleLambdaMetric.StartMetric(requestId.ToString(), true);

        try
        {
            // A null scope is normalized to an empty string, which the scope checks treat as a
            // request without scope.
            string scope = string.IsNullOrEmpty(requestedScope) ? string.Empty : requestedScope;

            logger.LogTrace("Device            : {FriendlyName}", FriendlyName);
            logger.LogTrace("Instance          : {Instance}", instance);
            logger.LogTrace("Action            : {DeviceActionRequest}", deviceActionRequest);
            logger.LogTrace("Scope             : {Scope}", scope);

            logger.LogTrace("IsMasterUser      : {IncludeEmptyScopeChannelsForMasterUser}", string.IsNullOrEmpty(scope) | includeEmptyScopeChannelsForMasterUser);
            logger.LogTrace("IncludeEmptyScopes: {IncludeEmptyScopeChannelsForMasterUser}", includeEmptyScopeChannelsForMasterUser);

            DeviceAction deviceAction = new(gateway, logger, deviceActionRequest, instance);

            // DeviceActionError is checked straight after construction, before any CCU access.
            if (deviceAction.DeviceActionError != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(deviceAction.DeviceActionError, requestValues, Enumerable.Empty<ReportProperty>()));
            }

            metric.AddMetric("Setup deviceAction", true);

            // State queries stop here without writing anything. Payload versions other than '3',
            // including a null requestValues, get a confirmation with no properties; version '3'
            // reads the current report properties.
            if (deviceActionRequest == HomematicDeviceActionRequestEnum.QueryStateRequest)
            {
                return requestValues?.PayloadVersion != "3" ? new OperateResult(AlexaConnectedHomeResult.QueryStateConfirmation(Enumerable.Empty<ReportProperty>(), requestValues)) :
                           new OperateResult(AlexaConnectedHomeResult.QueryStateConfirmation((await ReportNewValuesAfterAction(gateway, deviceAction)).Item1, requestValues));
            }

            // Runs before GetDeviceActionParameter and seeds ActionValues with a zero entry per
            // target datapoint plus cached state-list values; the parameters stage then writes new
            // values into the same ActionValues.
            GetOldValues(httpClientFactory, deviceAction);

            if (deviceAction.DeviceActionError != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(deviceAction.DeviceActionError, requestValues, Enumerable.Empty<ReportProperty>(), 0, 0));
            }

            metric.AddMetric("Get old values", true);

            // Validates the parameter count and sets the calculation flags (base value, operation,
            // divider, correction mode) that the following stages read.
            GetDeviceActionParameter(deviceAction, deviceActionRequest, scope, includeEmptyScopeChannelsForMasterUser, simulateOnly, parameters);

            if (deviceAction.DeviceActionError != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(deviceAction.DeviceActionError, requestValues, Enumerable.Empty<ReportProperty>(), 0, 0));
            }

            metric.AddMetric("Get device action parameters", true);

            // Reads one representative current value from the CCU, the minimum or maximum across
            // channels depending on the flags just set; it feeds the temperature and percentage
            // confirmations.
            DeviceActionOldValue oldValueResult = GetOldValue(httpClientFactory, deviceAction);

            if (oldValueResult.DeviceActionError != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(oldValueResult.DeviceActionError, requestValues, Enumerable.Empty<ReportProperty>(), 0, 0));
            }

            metric.AddMetric("Get old value", true);

            // Relative requests turn the step in NewValue into absolute values per datapoint here.
            DeviceActionResultEnum newValueResult = CalculateNewValues(deviceAction);

            if (newValueResult != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(newValueResult, requestValues, Enumerable.Empty<ReportProperty>(), 0, 0));
            }

            metric.AddMetric("Calculate new values", true);

            // The device-type routine fills AllIseIds/AllIseValues and the HomematicAction;
            // nothing is sent yet.
            OperateOnDeviceResult operateOnDeviceResult = await OperateOnDevice(clientLog, deviceAction);

            if (operateOnDeviceResult.Result != DeviceActionResultEnum.None)
            {
                return new OperateResult(GetDeviceActionErrorResult(operateOnDeviceResult, requestValues, Enumerable.Empty<ReportProperty>()));
            }

            metric.AddMetric("Operate on device", true);

            // OperateMultiple uses this mode: the lists and the DeviceAction are returned, and the
            // actual send happens once for all devices.
            if (collectValuesOnly)
            {
                return new OperateResult(operateOnDeviceResult, deviceAction);
            }

            // NoFurtherOperation is set by the virtual entertainment routine, which has already
            // executed its command through the gateway.
            if (!operateOnDeviceResult.NoFurtherOperation)
            {
                operateOnDeviceResult.OperationErrorString = string.Empty;

                // Control-variable rules are applied only on this path; OperateMultiple and
                // SetSystemVariable pass none.
                await OperateOnHomematicAsync(httpClientFactory, deviceAction, operateOnDeviceResult, controlVariables);

                // Only a non-empty OperationErrorString stops the run here; the result code is not
                // consulted.
                if (!string.IsNullOrEmpty(operateOnDeviceResult.OperationErrorString))
                {
                    return new OperateResult(GetDeviceActionErrorResult(operateOnDeviceResult, requestValues, Enumerable.Empty<ReportProperty>()));
                }

                metric.AddMetric("Operate on homematic", true);
            }

            (IEnumerable<ReportProperty> Item1, List<Channel> c, HomematicPropertyAttribute? p) r = requestValues?.PayloadVersion == "3"
                                                                                                        ? await ReportNewValuesAfterAction(gateway, deviceAction)
                                                                                                        : (Enumerable.Empty<ReportProperty>(), new List<Channel>(), null);

            List<ReportProperty> reportProperties = r.Item1.ToList();
            List<Channel> deviceChannels = r.c;
            HomematicPropertyAttribute? propertyAttribute = r.p;

            metric.AddMetric("Setup report values", true);

            // Started with Task.Run and never awaited, so the response returns at once while the
            // report follows about two seconds later; exceptions thrown inside do not reach the
            // catch below.
            async Task RunSendChangeReport()
            {
                await Task.Delay(2000); // Sometimes the CCU need some time to reflect the value change to ccu statelists
                await SendChangeReportForDeviceAction(gateway.ClientConfiguration.Username, requestValues?.SmartHomeRequestEndpoint?.EndpointId, reportProperties);
            }

            Task sendChangeReport = Task.Run(RunSendChangeReport);

            string result = DefaultOperateResult(gateway, deviceAction, oldValueResult, reportProperties, requestValues!);

            // The state list is updated from the reported properties after the response text is
            // built; without a property attribute, as on the non-version-3 path, this is skipped.
            propertyAttribute?.UpdateStatelistAfterDeviceAction(deviceAction, deviceChannels);
            return new OperateResult(result);
        }
        catch (Exception e)
        {
            // Any exception from a stage, including parse failures and dictionary lookups of
            // missing datapoints, becomes a DriverInternalError response; event id 1 marks it in
            // the log.
            logger.LogError(new EventId(1), e, "Unhandled exception occured on operate");
            return new OperateResult(GetDeviceActionErrorResult(DeviceActionResultEnum.DriverInternalError, requestValues, Enumerable.Empty<ReportProperty>(), 0, 0));
        }
        finally
        {
            metric.FinalizeMetrics();
            metric.LogMetrics(logger);
        }
    }

    /// <summary>
    /// Two devices share scope when both have no scopes, or both have scopes with at least one
    /// common entry. Example: {kitchen, hall} and {hall} match, while {kitchen} and {} do not. The
    /// copy into lists makes Intersect use the default, case-sensitive comparer.
    /// </summary>
    public bool SameScope(AlexaSmartHomeDevice alexaSmartHomeDevice)
    {
        HashSet<string> scopes = Scopes;
        HashSet<string> comparisionScopes = alexaSmartHomeDevice.Scopes;

        if (scopes.Any())
        {
            return comparisionScopes.Any() && scopes.ToList().Intersect(comparisionScopes.ToList()).Any();
        }

        return comparisionScopes.Any() == false;
    }

    /// <summary>
    /// Writes newValue into SystemVariableIseId outside the Operate pipeline; the TurnOnRequest
    /// DeviceAction only carries gateway, logger and simulate flag. Returns (true, empty) on
    /// success or (false, message). Because no control-variable rules are passed, a device with
    /// IsControllableVariable set always gets the not-found message.
    /// </summary>
    public async Task<(bool, string)> SetSystemVariable(IHttpClientFactory httpClientFactory, ICcuGateway gateway, bool simulateOnly, string newValue)
    {
        DeviceAction deviceAction = new(gateway, gateway.Logger, HomematicDeviceActionRequestEnum.TurnOnRequest, "")
                                    {
                                        SimulateOnly = simulateOnly
                                    };

        OperateOnDeviceResult deviceResult = new()
                                             {
                                                 AllIseIds = SystemVariableIseId.ToString(),
                                                 AllIseValues = newValue,
                                                 HomematicAction = OperateOnDeviceActionEnum.SetHomematicSystemVariable
                                             };

        await OperateOnHomematicAsync(httpClientFactory, deviceAction, deviceResult, Enumerable.Empty<ConfigurationControlVariablesOption>());
        string operationResult = deviceResult.OperationErrorString;
        return (string.IsNullOrEmpty(operationResult), operationResult);
    }

    /// <summary>
    /// Runs one request against several devices with a single CCU call and answers with a German
    /// sentence built from the supplied utterance fragments. Each device only collects its id/value
    /// pairs, and the first answer a device produces on its own is returned as is, before anything
    /// is sent.
    /// </summary>
    public static async Task<string> OperateMultiple(IGaldaRelClientLog clientLog, IHttpClientFactory httpClientFactory, IEnumerable<AlexaSmartHomeDevice> allDevices, ICcuGateway gateway,
                                                     HomematicDeviceActionRequestEnum deviceAction, bool simulateOnly, string? requestedScope,
                                                     bool includeEmptyScopeChannelsForMasterUser,
                                                     string deviceUtterance, string singleDeviceUtterance, string actionUtterance,
                                                     string singleActionUtterance, string turnedOnUtterance,
                                                     string turnedOffUtterance, string? room, string? roomPrefix, AlexaRequestValues? requestValues,
                                                     object[] parameters)
    {
        string iseIds = string.Empty;
        string iseValues = string.Empty;
        List<AlexaSmartHomeDevice> devices = allDevices.ToList();

        // The room text is roomPrefix and room joined by a space and trimmed, then given a leading
        // space. For example 'im' and 'Bad' give ' im Bad', and both empty give ''.
        string prefix = !string.IsNullOrEmpty(room) || !string.IsNullOrEmpty(roomPrefix) ? (roomPrefix + " " + room).Trim() : string.Empty;

        if (!string.IsNullOrEmpty(prefix))
        {
            prefix = " " + prefix;
        }

        // With no devices, on and off requests get a sentence naming the state that could not be
        // reached; any other request gets the generic nothing-found sentence.
        if (!devices.Any())
        {
            switch (deviceAction)
            {
                case HomematicDeviceActionRequestEnum.TurnOnRequest:
                    return $"Es wurden keine {deviceUtterance}{prefix} gefunden, welche {turnedOnUtterance} werden konnten.";

                case HomematicDeviceActionRequestEnum.TurnOffRequest:
                    return $"Es wurden keine {deviceUtterance}{prefix} gefunden, welche {turnedOffUtterance} werden konnten.";
            }

            return $"Es wurden leider keine {deviceUtterance}{prefix} gefunden.";
        }

        OperateResult? operateResult = null;

        foreach (AlexaSmartHomeDevice device in devices)
        {
            // In collect-only mode a successful run leaves the string null. A non-empty string
            // means the pipeline answered by itself, normally with an error, and the loop stops
            // before anything is sent.
            operateResult = await device.Operate(clientLog, httpClientFactory, gateway, deviceAction, "", simulateOnly, requestedScope, includeEmptyScopeChannelsForMasterUser, collectValuesOnly: true, Enumerable.Empty<ConfigurationControlVariablesOption>(), requestValues, parameters);

            if (!string.IsNullOrEmpty(operateResult.OperateResultString))
            {
                return operateResult.OperateResultString;
            }

            string operateOnDeviceActionResultIseIds = operateResult.OperateOnDeviceResult.AllIseIds;
            string operateOnDeviceActionResultIseValues = operateResult.OperateOnDeviceResult.AllIseValues;

            // Lists are concatenated with commas in device order; e.g. 101/1 and 202,203/1,1 give
            // ids 101,202,203 and values 1,1,1.
            iseIds += (!string.IsNullOrEmpty(iseIds) ? "," + operateOnDeviceActionResultIseIds : operateOnDeviceActionResultIseIds) ?? "";
            iseValues += (!string.IsNullOrEmpty(iseValues) ? "," + operateOnDeviceActionResultIseValues : operateOnDeviceActionResultIseValues) ?? "";
        }

        if (operateResult == null)
        {
            return "Es tut mir leid, aber es ist ein Fehler aufgetreten.";
        }

        // The merged lists go into the last device's result. That device's DeviceAction decides
        // the gateway, the simulate flag and the additional device actions that
        // ControlHomematicAsync merges.
        operateResult.OperateOnDeviceResult.AllIseIds = iseIds;
        operateResult.OperateOnDeviceResult.AllIseValues = iseValues;

        // Called on the first device; the instance matters only through IsControllableVariable
        // when the action is a system-variable write.
        string? result = await devices.First().FinishOperateMultiple(httpClientFactory, operateResult.Parameter, operateResult.OperateOnDeviceResult);

        if (!string.IsNullOrEmpty(result))
        {
            return result;
        }

        // Success sentence: singular fragments when exactly one device was operated, plural
        // otherwise; requests other than on and off get the generic sent-to-N sentence.
        switch (deviceAction)
        {
            case HomematicDeviceActionRequestEnum.TurnOnRequest:
                return devices.Count == 1 ?
                           $"Ok. {singleActionUtterance} {devices.Count} {singleDeviceUtterance}{prefix} {turnedOnUtterance}." :
                           $"Ok. {actionUtterance} {devices.Count} {deviceUtterance}{prefix} {turnedOnUtterance}.";

            case HomematicDeviceActionRequestEnum.TurnOffRequest:
                return devices.Count == 1 ?
                           $"Ok. {singleActionUtterance} {devices.Count} {singleDeviceUtterance}{prefix} {turnedOffUtterance}." :
                           $"Ok. {actionUtterance} {devices.Count} {deviceUtterance}{prefix} {turnedOffUtterance}.";
        }

        return $"Ok. Der Befehl wurde an {devices.Count} {deviceUtterance}{prefix} gesendet.";
    }

    /// <summary>
    /// Single-device entry point: runs the whole pipeline with control-variable rules and returns
    /// its response string.
    /// </summary>
    public async Task<string> OperateSingle(IGaldaRelClientLog clientLog,
                                            IHttpClientFactory httpClientFactory, ICcuGateway gateway,
                                            HomematicDeviceActionRequestEnum deviceAction, string instance,
                                            bool simulateOnly,
                                            string requestedScope, bool includeEmptyScopeChannelsForMasterUser,
                                            List<ConfigurationControlVariablesOption> controlVariables,
                                            AlexaRequestValues? requestValues, object[] parameters)
    {
        OperateResult operateResult = await Operate(clientLog, httpClientFactory, gateway, deviceAction, instance, simulateOnly, requestedScope, includeEmptyScopeChannelsForMasterUser, collectValuesOnly: false, controlVariables, requestValues, parameters);
        return operateResult.OperateResultString;
    }

    /// <summary>
    /// Logs one line per device with name, description and Actions rendered by ToText.
    /// </summary>
    public void LogDevice(ILogger logger)
    {
        logger.LogInformation("{FriendlyName} [{FriendlyDescription}] ==> {Text}", FriendlyName, FriendlyDescription, Actions.ToText());
    }

    /// <summary>
    /// Builds the properties to report after an action, plus the operated channels and the property
    /// attribute that Operate uses to update the state list. Sets ReportPropertiesOnAction and
    /// PropertyAttributeName on the DeviceAction before reading values.
    /// </summary>
    private async Task<(IEnumerable<ReportProperty>, List<Channel>, HomematicPropertyAttribute?)> ReportNewValuesAfterAction(ICcuGateway gateway, DeviceAction parameter, bool fromCache = false)
    {
        switch (VirtualGroupType)
        {
            case VirtualGroupTypeEnum.None:
            {
                OperatableChannel? firstOperatableChannel = OperatableChannels.FirstOrDefault();

                // Without any channel only synthetic properties exist. changeChannel reports the
                // fixed entertainment properties and turnOn/turnOff a fixed powerState, each
                // jumping to the shared return; other listed actions report nothing, and an
                // unlisted one throws ArgumentOutOfRangeException.
                if (firstOperatableChannel == null)
                {
                    ReportProperty? reportPropertyValue = null;

                    switch (parameter.HomematicDeviceAction)
                    {
                        case HomematicDeviceActionEnum.changeChannel:
                            reportPropertyValue = new ReportProperty(HomematicDeviceActionRequestEnum.ChangeChannelRequest, AlexaSmartHomeInterface.ChannelControllerInterface, "channel", parameter.VirtualEntertrainmentDeviceFixedReportProperties, typeof(object), typeof(string));
                            reportPropertyValue.SetFixedReportPropertyValue(parameter.VirtualEntertrainmentDeviceFixedReportProperties);
                            goto case HomematicDeviceActionEnum.none;

                        case HomematicDeviceActionEnum.turnOn:
                            reportPropertyValue = new ReportProperty(HomematicDeviceActionRequestEnum.TurnOnRequest, AlexaSmartHomeInterface.PowerControllerInterface, "powerState", "ON", typeof(string), typeof(string));
                            reportPropertyValue.SetFixedReportPropertyValue("ON");
                            goto case HomematicDeviceActionEnum.none;

                        case HomematicDeviceActionEnum.turnOff:
                            reportPropertyValue = new ReportProperty(HomematicDeviceActionRequestEnum.TurnOffRequest, AlexaSmartHomeInterface.PowerControllerInterface, "powerState", "ON", typeof(string), typeof(string));
                            reportPropertyValue.SetFixedReportPropertyValue("OFF");
                            goto case HomematicDeviceActionEnum.none;

                        case HomematicDeviceActionEnum.none:
                        case HomematicDeviceActionEnum.setTargetTemperature:
                        case HomematicDeviceActionEnum.incrementTargetTemperature:
                        case HomematicDeviceActionEnum.decrementTargetTemperature:
                        case HomematicDeviceActionEnum.setPercentage:
                        case HomematicDeviceActionEnum.setRangeValue:
                        case HomematicDeviceActionEnum.setColorTemperature:
                        case HomematicDeviceActionEnum.incrementPercentage:
                        case HomematicDeviceActionEnum.incrementRangeValue:
                        case HomematicDeviceActionEnum.decrementPercentage:
                        case HomematicDeviceActionEnum.decrementRangeValue:
                        case HomematicDeviceActionEnum.queryState:
                            return (reportPropertyValue == null ? Enumerable.Empty<ReportProperty>() : new List<ReportProperty>
                                                                                                       {
                                                                                                           reportPropertyValue
                                                                                                       }, new List<Channel>(), null);
                    }

                    throw new ArgumentOutOfRangeException();
                }

                HomematicPropertyAttribute propertyAttribute = firstOperatableChannel.Device.DevicePropertyInfo.PropertyAttribute;
                parameter.PropertyAttributeName = propertyAttribute.Name ?? "";
                Device d = firstOperatableChannel.Device;
                // Only the device channel whose id equals the operated channel's ChannelIseId is
                // passed to the attribute.
                List<Channel> deviceChannels = d.Channels.Where(dc => dc.IseId == firstOperatableChannel.ChannelIseId).ToList();
                parameter.ReportPropertiesOnAction = propertyAttribute.GetReportPropertiesOnAction(parameter, deviceChannels, null);
                // A fresh dictionary means no values are known in advance; new values from
                // ActionValues and CCU reads fill it.
                IEnumerable<ReportProperty> result = await GetReportPropertyValues(gateway.HttpClient,
                                                                                   false,
                                                                                   parameter,
                                                                                   new Dictionary<int, string>(),
                                                                                   fromCache);

                return (result, deviceChannels, propertyAttribute);
            }

            default:
            {
                // Grouped devices: with no channel there is nothing to report.
                OperatableChannel? firstOperatableChannel = OperatableChannels.FirstOrDefault();

                if (firstOperatableChannel == null)
                {
                    return (Enumerable.Empty<ReportProperty>(), new List<Channel>(), null);
                }

                List<ReportProperty> allProperties = new();
                List<Channel> deviceChannels = new();
                HomematicPropertyAttribute? propertyAttributeValue = null;

                // Report properties of every channel are collected; the first channel's attribute
                // supplies the name and is the one returned for the state-list update.
                foreach (OperatableChannel operatableChannel in OperatableChannels)
                {
                    HomematicPropertyAttribute propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;

                    if (propertyAttributeValue == null)
                    {
                        propertyAttributeValue = propertyAttribute;
                    }

                    Device d = operatableChannel.Device;
                    List<Channel> filteredDeviceChannels = d.Channels.Where(dc => dc.IseId == operatableChannel.ChannelIseId).ToList();
                    List<ReportProperty> reportProperties = propertyAttribute.GetReportPropertiesOnAction(parameter, filteredDeviceChannels, null);
                    allProperties.AddRange(reportProperties);
                    deviceChannels.AddRange(filteredDeviceChannels);
                }

                // The combined list replaces ReportPropertiesOnAction, so a single
                // GetReportPropertyValues call reads the values of all channels.
                parameter.ReportPropertiesOnAction = allProperties;
                parameter.PropertyAttributeName = propertyAttributeValue?.Name ?? "";
                IEnumerable<ReportProperty> allReportPropertyValues = await GetReportPropertyValues(gateway.HttpClient,
                                                                                                    false,
                                                                                                    parameter,
                                                                                                    new Dictionary<int, string>(),
                                                                                                    fromCache);

                ReportProperty? reportPropertyValue = null;
                List<ReportProperty> filteredProperties = new();

                // Keeps only the first property per Alexa interface. Example: two dimmers that
                // each report powerState and brightness yield one of each.
                foreach (ReportProperty reportPropertyValueKey in allReportPropertyValues)
                {
                    if (filteredProperties.Any(rp => rp.AlexaInterface == reportPropertyValueKey.AlexaInterface))
                    {
                        continue;
                    }

                    filteredProperties.Add(reportPropertyValueKey);

                    if ((reportPropertyValueKey.AlexaInterface == AlexaSmartHomeInterface.PowerControllerInterface && reportPropertyValueKey.PropertyName.Equals("powerState", StringComparison.OrdinalIgnoreCase)) ||
                        (reportPropertyValueKey.AlexaInterface == AlexaSmartHomeInterface.RangeControllerInterface && reportPropertyValueKey.PropertyName.Equals("rangeValue", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (reportPropertyValue == null)
                        {
                            reportPropertyValue = reportPropertyValueKey;
                        }
                    }
                }

                // The group reports anything only when a PowerController powerState or
                // RangeController rangeValue property is among them; that entry only serves as a
                // presence flag, and the whole filtered list is returned.
                return (reportPropertyValue == null
                            ? Enumerable.Empty<ReportProperty>()
                            : filteredProperties, deviceChannels, propertyAttributeValue);
            }
        }
    }

    /// <summary>
    /// Checks only the parameter count per request: SetMode needs exactly one, SetColor exactly
    /// three, value requests at least one, and parameterless requests accept anything.
    /// ProActivelyReport and any unlisted request yield UnsupportedTargetSetting.
    /// </summary>
    private DeviceActionResultEnum CheckDeviceActionParameters(
        HomematicDeviceActionRequestEnum deviceActionRequest, IReadOnlyCollection<object>? parameters)
    {
        switch (deviceActionRequest)
        {
            case HomematicDeviceActionRequestEnum.TurnOnRequest:
            case HomematicDeviceActionRequestEnum.TurnOffRequest:
            case HomematicDeviceActionRequestEnum.QueryStateRequest:
            case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
            case HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest:
            case HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest:
            case HomematicDeviceActionRequestEnum.ToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOffToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOnToggleRequest:
            case HomematicDeviceActionRequestEnum.SetThermostatModeRequest:
                return DeviceActionResultEnum.None;

            case HomematicDeviceActionRequestEnum.SetModeRequest:
                // A null array fails the property pattern too, so it is rejected like a wrong
                // count.
                if (parameters is not {Count: 1})
                {
                    return DeviceActionResultEnum.UnsupportedTargetSetting;
                }

                return DeviceActionResultEnum.None;

            case HomematicDeviceActionRequestEnum.SetColorRequest:
                if (parameters is not {Count: 3})
                {
                    return DeviceActionResultEnum.UnsupportedTargetSetting;
                }

                return DeviceActionResultEnum.None;

            case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
            case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
            case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
            case HomematicDeviceActionRequestEnum.SetPercentageRequest:
            case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
            case HomematicDeviceActionRequestEnum.SetRangeValueRequest:
            case HomematicDeviceActionRequestEnum.DecrementRangeValueRequest:
            case HomematicDeviceActionRequestEnum.IncrementRangeValueRequest:
                if (parameters == null || parameters.Count == 0)
                {
                    return DeviceActionResultEnum.UnsupportedTargetSetting;
                }

                return DeviceActionResultEnum.None;

            case HomematicDeviceActionRequestEnum.ProActivelyReport:
                return DeviceActionResultEnum.UnsupportedTargetSetting;

            default:
                return DeviceActionResultEnum.UnsupportedTargetSetting;
        }
    }

    /// <summary>
    /// Copies request data onto the DeviceAction and configures how the new value is obtained.
    /// Absolute requests parse and store it now and set NewValueIsIset. Relative ones keep the step
    /// text and set operation, base value choice, divider and correction mode for
    /// CalculateNewValues and AutoCorrectValues. Parse failures throw and reach Operate's handler.
    /// </summary>
    private void GetDeviceActionParameter(DeviceAction deviceAction,
                                          HomematicDeviceActionRequestEnum deviceActionRequest,
                                          string scope, bool includeEmptyScopeChannelsForMasterUser,
                                          bool simulateOnly, object[] parameters)
    {
        deviceAction.DeviceActionError = CheckDeviceActionParameters(deviceActionRequest, parameters);

        if (deviceAction.DeviceActionError != DeviceActionResultEnum.None)
        {
            return;
        }

        deviceAction.Parameters = parameters;
        deviceAction.Scope = scope;
        deviceAction.IncludeEmptyScopeChannelsForMasterUser = includeEmptyScopeChannelsForMasterUser;
        deviceAction.SimulateOnly = simulateOnly;

        switch (deviceActionRequest)
        {
            case HomematicDeviceActionRequestEnum.TurnOnRequest:
            case HomematicDeviceActionRequestEnum.TurnOffRequest:
            case HomematicDeviceActionRequestEnum.QueryStateRequest:
            case HomematicDeviceActionRequestEnum.ChangeChannelRequest:
            case HomematicDeviceActionRequestEnum.SetModeRequest:
            case HomematicDeviceActionRequestEnum.ToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOffToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOnToggleRequest:
            case HomematicDeviceActionRequestEnum.SetThermostatModeRequest:
                // Parameterless requests skip range checks in AutoCorrectValues.
                deviceAction.IgnoreValueRange = true;
                return;

            case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
            {
                string targetTemperature = parameters[0].ToString();
                deviceAction.NewValue = targetTemperature;
                // Parsed with en-GB, so the decimal separator is a dot: '21.5' becomes 21.5. A
                // null ToString result parses as 0.
                deviceAction.NewValueDecimal = decimal.Parse(targetTemperature ?? "0", new System.Globalization.CultureInfo("en-GB"));
                deviceAction.ActionValues.SaveNewValues(deviceAction.NewValueDecimal);
                deviceAction.CommandParameterValue = targetTemperature;

                // Absolute sets still mark which old value GetOldValue selects for the
                // confirmation: here the largest across channels.
                deviceAction.UseMaxOldValue = true;
                return;
            }

            case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
            {
                string incrementTargetTemperature = parameters[0].ToString();
                deviceAction.NewValue = incrementTargetTemperature;
                deviceAction.CommandParameterValue = incrementTargetTemperature;
                // Increments take the smallest current value as GetOldValue's pick and decrements
                // the largest. The step is kept as text, applied by value in CalculateNewValues,
                // and ToMax is handed to AutoCorrectValues.
                deviceAction.UseMinOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByValue;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Add;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMax;
                return;
            }

            case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
            {
                string decrementTargetTemperature = parameters[0].ToString();
                deviceAction.NewValue = decrementTargetTemperature;
                deviceAction.CommandParameterValue = decrementTargetTemperature;
                deviceAction.UseMaxOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByValue;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Subtract;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMin;
                return;
            }

            case HomematicDeviceActionRequestEnum.SetRangeValueRequest:
            {
                string setRangeValue = parameters[0].ToString();
                // Range and percentage requests arrive in percent and are stored as fractions:
                // '75' becomes 0.75 and NewValue '0.75', with two decimals in the invariant
                // culture. CommandParameterValue keeps the raw '75', which TransformCommand
                // matches against custom command sequences.
                decimal newDecimalValue = decimal.Parse(setRangeValue ?? "0", new System.Globalization.CultureInfo("en-GB")) / 100;
                deviceAction.NewValueDecimal = newDecimalValue;
                deviceAction.NewValue = newDecimalValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

                deviceAction.ActionValues.SaveNewValues(newDecimalValue);

                deviceAction.CommandParameterValue = setRangeValue;

                deviceAction.NewValueIsIset = true;
                return;
            }

            case HomematicDeviceActionRequestEnum.DecrementRangeValueRequest:
            {
                string decrementRangeValue = parameters[0].ToString();
                deviceAction.NewValue = decrementRangeValue;
                deviceAction.CommandParameterValue = decrementRangeValue;
                deviceAction.UseMaxOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByPercent;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Subtract;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMin;
                // Relative range and percentage steps are divided by 100 in CalculateNewValues, so
                // a step of '10' becomes 0.1.
                deviceAction.NewValueDivider = 100;
                return;
            }

            case HomematicDeviceActionRequestEnum.IncrementRangeValueRequest:
            {
                string incrementRangeValue = parameters[0].ToString();
                deviceAction.NewValue = incrementRangeValue;
                deviceAction.CommandParameterValue = incrementRangeValue;
                deviceAction.UseMinOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByPercent;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Add;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMax;
                deviceAction.NewValueDivider = 100;
                return;
            }

            case HomematicDeviceActionRequestEnum.SetPercentageRequest:
            {
                string setPercentageValue = parameters[0].ToString();
                decimal newDecimalValue = decimal.Parse(setPercentageValue ?? "0", new System.Globalization.CultureInfo("en-GB")) / 100;
                deviceAction.NewValueDecimal = newDecimalValue;
                deviceAction.NewValue = newDecimalValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

                deviceAction.ActionValues.SaveNewValues(newDecimalValue);
                deviceAction.CommandParameterValue = setPercentageValue;

                deviceAction.NewValueIsIset = true;
                return;
            }

            case HomematicDeviceActionRequestEnum.SetColorRequest:
            {
                // The three parameters go to ColorValue.Create. The first channel's attribute then
                // converts the colour into per-datapoint values for all operatable channels, and
                // range correction is switched off.
                ColorValue newHsvColor = ColorValue.Create(parameters[0]?.ToString(), parameters[1]?.ToString(), parameters[2]?.ToString());

                HomematicPropertyAttribute? attribute = OperatableChannels.First().Device.DevicePropertyInfo.PropertyAttribute;
                Dictionary<int, string> newIseValues = attribute.ColorValueToIseIdValues(OperatableChannels, newHsvColor);

                deviceAction.DeviceActionRequestedValue = newHsvColor.HsbColor();
                deviceAction.ActionValues.SaveNewValues(newIseValues);
                deviceAction.NewValueIsIset = true;
                deviceAction.AutoCorrectValueRange = false;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.None;
                return;
            }

            case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
            {
                string newKelvinValue = parameters[0].ToString();
                deviceAction.NewValue = newKelvinValue;
                // Colour temperature keeps the kelvin value as given and uses the nearest-bound
                // correction mode.
                deviceAction.NewValueDecimal = decimal.Parse(newKelvinValue ?? "0", new System.Globalization.CultureInfo("en-GB"));
                deviceAction.ActionValues.SaveNewValues(deviceAction.NewValueDecimal);
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToNearest;
                deviceAction.CommandParameterValue = newKelvinValue;
                deviceAction.UseMaxOldValue = true;
                return;
            }

            case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
            {
                string incrementPercentageValue = parameters[0].ToString();
                deviceAction.NewValue = incrementPercentageValue;
                deviceAction.CommandParameterValue = incrementPercentageValue;
                deviceAction.UseMinOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByPercent;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Add;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMax;
                deviceAction.NewValueDivider = 100;
                return;
            }

            case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
            {
                string decrementPercentageValue = parameters[0].ToString();
                deviceAction.NewValue = decrementPercentageValue;
                deviceAction.CommandParameterValue = decrementPercentageValue;
                deviceAction.UseMaxOldValue = true;
                deviceAction.ValueCalculationMode = NewValueCalculationModeEnum.IncreaseOrDecreaseByPercent;
                deviceAction.ValueCalculationOperation = NewValueCalculationOperationEnum.Subtract;
                deviceAction.AutoCorrectValueRange = true;
                deviceAction.NewValueCorrectionMode = NewValueAutoCorrectionModeEnum.ToMin;
                deviceAction.NewValueDivider = 100;
                return;
            }

            default:
                // Requests that passed CheckDeviceActionParameters but are not configured here,
                // such as Increase/DecreaseColorTemperature, end with UnsupportedTargetSetting.
                deviceAction.DeviceActionError = DeviceActionResultEnum.UnsupportedTargetSetting;
                return;
        }
    }

    /// <summary>
    /// Prepares ActionValues with the current state: a zero new value per target datapoint and the
    /// cached state-list values of all datapoints. When the action requires it and the device is
    /// not a controllable variable, fresh values are read from state.cgi. Failures are recorded in
    /// ActionValues.DeviceActionError rather than thrown.
    /// </summary>
    private void GetOldValues(IHttpClientFactory httpClientFactory, DeviceAction deviceAction)
    {
        DeviceActionValues actionValues = deviceAction.ActionValues;
        ILogger logger = deviceAction.Logger;
        ICcuGateway gateway = deviceAction.Gateway;
        string username = gateway.ClientConfiguration.Username;
        IDatapointStateManager stateManager = gateway.DeviceStateList;
        OperationDatapointNameEnum operationDatapointName = deviceAction.HomematicDeviceAction.ToOperationDatapointName();
        // A channel takes part when it has a datapoint for this action whose id is not -1; -1
        // marks a datapoint the channel lacks.
        var operateableChannels = OperatableChannels.Where(oc => oc.OperationDatapointIseIds.ContainsKey(operationDatapointName) && oc.OperationDatapointIseIds[operationDatapointName] != -1);

        foreach (OperatableChannel operatableChannel in operateableChannels)
        {
            actionValues.SaveNewValue(operatableChannel.OperationDatapointIseIds[operationDatapointName], decimal.Zero);
        }

        // Every datapoint id of every channel except 0, deduplicated, is looked up in the state
        // list for the user.
        IEnumerable<int> allIseIds = OperatableChannels
                                     .SelectMany(oc => oc.OperationDatapointIseIds.Values)
                                     .Where(v => v != 0)
                                     .Distinct();
        actionValues.SaveStatelistValues(stateManager.GetDatapointValues(username, allIseIds.ToArray()));

        if (!deviceAction.MustReadOldValueBeforeSetNewValue || IsControllableVariable)
        {
            return;
        }

        // Comma list of the target datapoint ids, skipping channels without the datapoint or with
        // id -1; e.g. ids 1234, -1 and 5678 give '1234,5678'.
        string iseIdsString = OperatableChannels.Aggregate(string.Empty, (current, operatableChannel) //
                                                               => operatableChannel.OperationDatapointIseIds.ContainsKey(operationDatapointName) switch
                                                                  {
                                                                      false
                                                                          => current,
                                                                      true when operatableChannel.OperationDatapointIseIds[operationDatapointName] == -1
                                                                          => current,
                                                                      _
                                                                          => current + (!string.IsNullOrEmpty(current) ? "," : "") + operatableChannel.OperationDatapointIseIds[operationDatapointName]
                                                                  });

        // No target datapoint means there is nothing to read.
        if (string.IsNullOrEmpty(iseIdsString))
        {
            return;
        }

        Uri bUri = new(gateway.ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/state.cgi");
        UriBuilder bCcuUriBuilder = new(bUri);
        Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(bCcuUriBuilder.Query);
        query.Add("datapoint_id", new StringValues(iseIdsString));

        if (!string.IsNullOrEmpty(gateway.ClientConfiguration.XmlApiAuthorization))
        {
            query.Add("sid", gateway.ClientConfiguration.XmlApiAuthorization);
        }

        string queryRequest = QueryHelpers.AddQueryString(bUri.ToString(), query.ToSimpleDictionary());

        try
        {
            HttpClient ccuClient = httpClientFactory.CreateClient("TrustedCCU");
            ccuClient.Timeout = TimeSpan.FromSeconds(10);
            // Blocks on the asynchronous call, with a 10-second client timeout.
            HttpResponseMessage responseMessage = ccuClient.GetAsync(queryRequest).Result;
            responseMessage.EnsureSuccessStatusCode();
            Stream stream = responseMessage.Content.ReadAsStreamAsync().Result;

            XmlSerializer serializer = new(typeof(ValueStateResponse));
            using StreamReader sr = new(stream, Encoding.GetEncoding("ISO-8859-1"));
            // An answer that is not a ValueStateResponse leaves only the seeded and cached values.
            if (serializer.Deserialize(sr) is not ValueStateResponse apiResult)
            {
                return;
            }

            foreach (ValueStateResponseValues value in apiResult.Values)
            {
                // Each value is parsed as an en-GB decimal; a non-numeric answer throws and is
                // recorded as DriverInternalError.
                decimal setValue = decimal.Parse(value.Value, new System.Globalization.CultureInfo("en-GB"));
                int iseId = Convert.ToInt32(value.IseId);
                actionValues.SaveOldValue(iseId, setValue);
            }
        }
        catch (HttpRequestException ex)
        {
            logger.LogError("Request was not successfully. HttpRequestException: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
            actionValues.DeviceActionError = DeviceActionResultEnum.BridgeOfflineError;
        }
        catch (TaskCanceledException ex)
        {
            logger.LogError("Request was not successfully. Timeout occured: {TkeMessage}/{TkeStackTrace}", ex.Message, ex.StackTrace);
            actionValues.DeviceActionError = DeviceActionResultEnum.BridgeOfflineError;
        }
        catch (Exception ex)
        {
            logger.LogError("Request was not successfully. Unhandled exception: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
            actionValues.DeviceActionError = DeviceActionResultEnum.DriverInternalError;
        }
    }

    /// <summary>
    /// Reads the target datapoints again and reduces them to one old value for confirmations.
    /// Returns an empty result without CCU access when no read is required or the device is a
    /// controllable variable.
    /// </summary>
    private DeviceActionOldValue GetOldValue(IHttpClientFactory httpClientFactory, DeviceAction parameter)
    {
        DeviceActionOldValue result = new();
        ILogger logger = parameter.Logger;
        ICcuGateway gateway = parameter.Gateway;

        if (!parameter.MustReadOldValueBeforeSetNewValue || IsControllableVariable)
        {
            return result;
        }

        // Unlike GetOldValues, this indexes the dictionary directly. A channel without the
        // action's datapoint therefore throws KeyNotFoundException here, before the try, and
        // Operate answers DriverInternalError.
        string iseIdsString = OperatableChannels.Aggregate(string.Empty,
                                                           (current, operatableChannel) => operatableChannel.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()] != -1
                                                                                               ? current + (!string.IsNullOrEmpty(current) ? "," : "") + operatableChannel.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()]
                                                                                               : current);

        if (string.IsNullOrEmpty(iseIdsString))
        {
            return result;
        }

        Uri bUri = new(gateway.ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/state.cgi");
        UriBuilder bCcuUriBuilder = new(bUri);
        Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(bCcuUriBuilder.Query);
        query.Add("datapoint_id", new StringValues(iseIdsString));

        if (!string.IsNullOrEmpty(gateway.ClientConfiguration.XmlApiAuthorization))
        {
            query.Add("sid", gateway.ClientConfiguration.XmlApiAuthorization);
        }

        string queryRequest = QueryHelpers.AddQueryString(bUri.ToString(), query.ToSimpleDictionary());

        try
        {
            HttpClient ccuClient = httpClientFactory.CreateClient("TrustedCCU");
            ccuClient.Timeout = TimeSpan.FromSeconds(10);
            HttpResponseMessage responseMessage = ccuClient.GetAsync(queryRequest).Result;
            responseMessage.EnsureSuccessStatusCode();
            Stream stream = responseMessage.Content.ReadAsStreamAsync().Result;

            XmlSerializer serializer = new(typeof(ValueStateResponse));
            // -1 marks no value yet, so the first value is always taken; after that,
            // UseMaxOldValue keeps the largest and UseMinOldValue the smallest. Example: 19, 21.5
            // and 20 give 21.5 with max, 19 with min and 19 with neither flag. Without values the
            // result stays -1.
            decimal oldDecimalValue = -1;
            using StreamReader sr = new(stream, Encoding.GetEncoding("ISO-8859-1"));
            if (serializer.Deserialize(sr) is ValueStateResponse apiResult)
            {
                foreach (ValueStateResponseValues value in apiResult.Values)
                {
                    decimal setValue = decimal.Parse(value.Value, new System.Globalization.CultureInfo("en-GB"));

                    if (oldDecimalValue == -1 ||
                        (parameter.UseMaxOldValue && oldDecimalValue < setValue) ||
                        (parameter.UseMinOldValue && oldDecimalValue > setValue))
                    {
                        oldDecimalValue = setValue;
                    }
                }
            }

            result.OldValue = oldDecimalValue;
            logger.LogTrace("Selected          : {ResultOldValue}", result.OldValue);
        }
        catch (HttpRequestException ex)
        {
            logger.LogError("Request was not successfully. HttpRequestException: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
            result.DeviceActionError = DeviceActionResultEnum.BridgeOfflineError;
        }
        catch (TaskCanceledException ex)
        {
            logger.LogError("Request was not successfully. Timeout occured: {TkeMessage}/{TkeStackTrace}", ex.Message, ex.StackTrace);
            result.DeviceActionError = DeviceActionResultEnum.BridgeOfflineError;
        }
        catch (Exception ex)
        {
            logger.LogError("Request was not successfully. Unhandled exception: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
            result.DeviceActionError = DeviceActionResultEnum.DriverInternalError;
        }

        return result;
    }

    /// <summary>
    /// Resolves a value for each property in ReportPropertiesOnAction and returns those that got
    /// one, plus any with a fixed value. Sources are new values from ActionValues, values the
    /// caller already knows, the state-list cache, or one state.cgi request. knownIseValues is
    /// filled in place; errors are logged, and the properties gathered so far are returned.
    /// </summary>
    public async Task<IEnumerable<ReportProperty>> GetReportPropertyValues(HttpClient ccuClient, bool useFixedValue, DeviceAction parameter, Dictionary<int, string> knownIseValues, bool fromCache = false)
    {
        if (!parameter.ReportPropertiesOnAction.Any())
        {
            return Enumerable.Empty<ReportProperty>();
        }

        Dictionary<int, string> newDeviceValues = parameter.ActionValues.GetNewDeviceValues();

        // Ids still to fetch: property ids that are not null, not already known and not among the
        // new device values, deduplicated. Example: properties on 100, 101 and 100 with 101 known
        // give '100'.
        string iseIds = parameter.ReportPropertiesOnAction
                                 .Where(rp => rp.GetPropertyValueIseId != null)
                                 .Where(rp => !knownIseValues.ContainsKey(rp.GetPropertyValueIseId.Value))
                                 .Select(rp => rp.GetPropertyValueIseId.Value)
                                 .Distinct()
                                 .Where(i => !newDeviceValues.ContainsKey(i))
                                 .Aggregate(string.Empty, (current, iseId) => current + (!string.IsNullOrEmpty(current) ? "," : "") + iseId);

        ILogger logger = parameter.Logger;

        ICcuGateway gateway = parameter.Gateway;
        string username = gateway.ClientConfiguration.Username;
        // Debug lines are written only when debug settings are enabled for this user.
        ILogger? debugLogger = gateway.ClientConfiguration.DebugSettings.EnabledForUser(username) ? logger : null;

        Uri bUri = new(gateway.ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/state.cgi");
        UriBuilder bCcuUriBuilder = new(bUri);
        Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(bCcuUriBuilder.Query);
        query.Add("datapoint_id", new StringValues(iseIds));

        if (!string.IsNullOrEmpty(gateway.ClientConfiguration.XmlApiAuthorization))
        {
            query.Add("sid", gateway.ClientConfiguration.XmlApiAuthorization);
        }

        string queryRequest = QueryHelpers.AddQueryString(bUri.ToString(), query.ToSimpleDictionary());
        // The result starts with properties whose value is fixed, so they are reported even when
        // nothing else is read.
        List<ReportProperty> result = parameter.ReportPropertiesOnAction.Where(rp => rp.ReportPropertyValueAsFixedValue != null).ToList();

        // With nothing to fetch and nothing known, only the fixed properties are returned.
        if (string.IsNullOrEmpty(iseIds) && !knownIseValues.Any() && !newDeviceValues.Any())
        {
            return result;
        }

        // Non-empty new values are added to the caller's dictionary and take precedence over
        // anything fetched, since their ids were left out of the fetch list.
        foreach (KeyValuePair<int, string> keyValuePair in newDeviceValues)
        {
            (int id, string value) = keyValuePair;

            if (!string.IsNullOrEmpty(value))
            {
                knownIseValues[id] = value;
            }
        }

        bool valuesFetched = false;

        debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} FromCache: {FromCache} NoStateList: {NoStates}", parameter.HomematicDeviceAction, iseIds, fromCache, gateway.DeviceStateList == null);

        // Only a state query asked to use the cache reads from the state list. Its ids were
        // filtered against known and new values, so Add does not meet an existing key.
        if (fromCache && parameter.HomematicDeviceAction == HomematicDeviceActionEnum.queryState && !string.IsNullOrEmpty(iseIds))
        {
            // Load current state from cache
            IDatapointStateManager? stateManager = gateway.DeviceStateList;
            if (stateManager != null)
            {
                string[] ises = iseIds.Split(',');
                foreach (string ise in ises)
                {
                    knownIseValues.Add(Convert.ToInt32(ise), stateManager.GetValue(gateway.ClientConfiguration.Username, ise));
                }

                valuesFetched = true;

                debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> ValuesFromCache", parameter.HomematicDeviceAction, iseIds);
            }
        }

        try
        {
            // The CCU is read only when the cache did not supply values and there is a real id
            // list; a lone '0' is skipped.
            if (!valuesFetched && !string.IsNullOrEmpty(iseIds) && !"0".Equals(iseIds))
            {
                // useFixedValue is set by the event-driven overload: the first id of the list
                // receives NewValue and no request is made.
                if (useFixedValue && int.TryParse(iseIds.Split(",")[0], out int fixedValueIseId))
                {
                    // For fixed values we don't need to read the ccu datapoint values because 
                    // the value is providaded by the HConnect executable
                    debugLogger?.LogDebug("({NewValue})RPROP: [{Action}] Ise: {Ise} ==> ValuesFromCCU: {Values}", parameter.NewValue, parameter.HomematicDeviceAction, iseIds, string.Join(",", knownIseValues.Select(iv => $"{iv.Key}:{iv.Value}")));
                    knownIseValues.Add(fixedValueIseId, parameter.NewValue);
                }
                else
                {
                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> ClientRequest start", parameter.HomematicDeviceAction, iseIds);

                    // If we need more values then those which we know then get them from CCU
                    HttpResponseMessage responseMessage = ccuClient.GetAsync(queryRequest).GetAwaiter().GetResult();
                    responseMessage.EnsureSuccessStatusCode();

                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> ClientRequest success", parameter.HomematicDeviceAction, iseIds);

                    Stream stream = await responseMessage.Content.ReadAsStreamAsync();

                    XmlSerializer serializer = new(typeof(ValueStateResponse));
                    using StreamReader sr = new(stream, Encoding.GetEncoding("ISO-8859-1"));
                    if (serializer.Deserialize(sr) is ValueStateResponse apiResult)
                    {
                        foreach (ValueStateResponseValues value in apiResult.Values)
                        {
                            // Fetched ids were excluded from the known set, so each Add targets a
                            // new key.
                            knownIseValues.Add(Convert.ToInt32(value.IseId), value.Value);
                        }
                    }

                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> ValuesFromCCU", parameter.HomematicDeviceAction, iseIds);
                }
            }

            // State directly after an action has not boolean state!
            string? optimizedValue = string.IsNullOrEmpty(parameter.NewValue) ? string.IsNullOrEmpty(parameter.DeviceOperationValue) ? null : parameter.DeviceOperationValue : parameter.NewValue;

            foreach (ReportProperty reportPropertyValue in parameter.ReportPropertiesOnAction)
            {
                bool valueHasAlreadyBeenSetFromDeviceAction = false;

                // For set-percentage requests, brightness, powerLevel and percentage properties
                // take the requested value directly instead of the CCU reading, e.g. NewValue
                // '0.75' after a 75 percent request.
                if (!string.IsNullOrEmpty(optimizedValue))
                {
                    switch (reportPropertyValue.AlexaInterface)
                    {
                        case AlexaSmartHomeInterface.BrightnessControllerInterface:
                        case AlexaSmartHomeInterface.PercentageControllerInterface:
                        case AlexaSmartHomeInterface.PowerLevelControllerInterface:
                            if (parameter.DeviceActionRequest == HomematicDeviceActionRequestEnum.SetPercentageRequest)
                            {
                                if (reportPropertyValue.PropertyName.Equals("brightness", StringComparison.OrdinalIgnoreCase) ||
                                    reportPropertyValue.PropertyName.Equals("powerLevel", StringComparison.OrdinalIgnoreCase) ||
                                    reportPropertyValue.PropertyName.Equals("percentage", StringComparison.OrdinalIgnoreCase))
                                {
                                    reportPropertyValue.SetIseValueFromString(logger, "", optimizedValue, null);
                                    valueHasAlreadyBeenSetFromDeviceAction = true;
                                }
                            }

                            break;
                    }
                }

                // Properties without an id, with id 0 or without a known value are left out of the
                // result.
                if (valueHasAlreadyBeenSetFromDeviceAction)
                {
                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> Property set from device action", parameter.HomematicDeviceAction, iseIds);
                    result.Add(reportPropertyValue);
                }
                else if ((reportPropertyValue.GetPropertyValueIseId is null or 0))
                {
                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> No isedid for value", parameter.HomematicDeviceAction, iseIds);
                }
                else if (!knownIseValues.TryGetValue(reportPropertyValue.GetPropertyValueIseId.Value, out string? value))
                {
                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise} ==> No value from iseid value", parameter.HomematicDeviceAction, iseIds);
                }
                else
                {
                    // The label combines attribute name, datapoint id and user. It is passed with
                    // the value and the event source for conversion and logging.
                    string idAtGateway = $"[{parameter.PropertyAttributeName}] IseId {reportPropertyValue.GetPropertyValueIseId}@{gateway.ClientConfiguration.Username}";
                    debugLogger?.LogDebug("RPROP: [{Action}] Ise: {Ise}/Prop: {Prop} ==> Set value {Id}: {Value}", parameter.HomematicDeviceAction, iseIds, reportPropertyValue.PropertyName, idAtGateway, value);
                    reportPropertyValue.SetIseValueFromString(logger, idAtGateway, value, parameter.EventSource);
                    result.Add(reportPropertyValue);
                }
            }
        }
        catch (HttpRequestException ex)
        {
            logger.LogError("Request was not successfully. HttpRequestException: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (TaskCanceledException ex)
        {
            logger.LogError("Request was not successfully. Timeout occured: {TkeMessage}/{TkeStackTrace}", ex.Message, ex.StackTrace);
        }
        catch (Exception ex)
        {
            logger.LogError("Request was not successfully. Unhandled exception: {EMessage}/{EStackTrace}", ex.Message, ex.StackTrace);
        }

        return result;
    }

    /// <summary>
    /// Event-driven reporting for the first operatable channel. A DeviceAction built from the event
    /// carries the new value and event source, and the event key selects the report properties.
    /// useFixedValue lets the new value stand in for the first datapoint, and knownIseValues is
    /// extended in place.
    /// </summary>
    public async Task<IEnumerable<ReportProperty>> ReportNewValuesAfterAction(HomematicDeviceActionRequestEnum requestAction, HomematicEvent eventSource, ILogger logger, ICcuGateway gateway, string? newValue, Dictionary<int, string> knownIseValues)
    {
        OperatableChannel? firstOperatableChannel = OperatableChannels.FirstOrDefault();

        if (firstOperatableChannel == null)
        {
            return Enumerable.Empty<ReportProperty>();
        }

        HomematicPropertyAttribute propertyAttribute = firstOperatableChannel.Device.DevicePropertyInfo.PropertyAttribute;
        Device d = firstOperatableChannel.Device;

        DeviceAction parameters = new(gateway, logger, requestAction, "")
                                  {
                                      NewValue = newValue,
                                      EventSource = eventSource,
                                      PropertyAttributeName = propertyAttribute.Name ?? ""
                                  };

        parameters.ReportPropertiesOnAction = propertyAttribute.GetReportPropertiesOnAction(parameters, d.Channels.Where(dc => dc.IseId == firstOperatableChannel.ChannelIseId).ToList(), eventSource.EventKey);
        IEnumerable<ReportProperty> result = await GetReportPropertyValues(gateway.HttpClient, true, parameters, knownIseValues);
        return result;
    }

    /// <summary>
    /// Turns a relative step into absolute values in ActionValues. An operation of Nothing returns
    /// at once and leaves NewValueIsIset as GetDeviceActionParameter set it; controllable variables
    /// also return without computing. Otherwise NewValue is parsed with en-GB and divided by
    /// NewValueDivider, e.g. '10' / 100 = 0.1, and NewValueIsIset is set so TransformCommand
    /// formats the computed values.
    /// </summary>
    private DeviceActionResultEnum CalculateNewValues(DeviceAction parameter)
    {
        switch (parameter.ValueCalculationOperation)
        {
            case NewValueCalculationOperationEnum.Nothing:
                return DeviceActionResultEnum.None;

            default:
                if (IsControllableVariable)
                {
                    return DeviceActionResultEnum.None;
                }

                decimal newValue = decimal.Parse(parameter.NewValue, new System.Globalization.CultureInfo("en-GB")) / parameter.NewValueDivider;
                parameter.ActionValues.CalculateNewValues(newValue, parameter.ValueCalculationMode, parameter.ValueCalculationOperation);

                if (parameter.ActionValues.DeviceActionError != DeviceActionResultEnum.None)
                {
                    return parameter.ActionValues.DeviceActionError;
                }

                break;
        }

        parameter.NewValueIsIset = true;
        return DeviceActionResultEnum.None;
    }

    /// <summary>
    /// Virtual entertainment devices send a command through the gateway instead of writing CCU
    /// datapoints. The first parameter is split as command@id##target, e.g. 'POWER@42##tv' gives
    /// command 'POWER', device id 42 and target 'tv', and the full ##-split array is passed on.
    /// NoFurtherOperation stops Operate from contacting the CCU.
    /// </summary>
    private async Task<OperateOnDeviceResult> OperateOnDevice_VirtualEntertainmentDeviceAction(DeviceAction parameterInfo)
    {
        if (AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.VirtualEntertainmentDevice)
        {
            // Virtual entertainment Device
            // Replace NewValue with command string and iseid with appliance id
            ICcuGateway gateway = parameterInfo.Gateway;
            // A parameter without '@' or '##' leaves the arrays too short, and the index access
            // throws into Operate's handler.
            string[] operationParameters = parameterInfo.Parameters[0]?.ToString()?.Split('@') ?? Array.Empty<string>();
            string newValue = operationParameters[0];
            string allIseIdDetails = operationParameters[1];
            string[] allIseIdDetailsArray = allIseIdDetails.Split("##");
            int virtualEntertainmentDeviceIseId = Convert.ToInt32(allIseIdDetailsArray[0]);
            string targetDeviceAlexaSmartgomeName = allIseIdDetailsArray[1];
            GaldaRel.Models.Smarthome.Entertainment.Models.VirtualEntertainmentDevice? dev = gateway.DiscoveredEntertainmentDevices.FirstOrDefault(ded => ded.IseId == virtualEntertainmentDeviceIseId);
            await gateway.ExecuteVirtualEntertainmentDeviceCommand(dev, newValue, targetDeviceAlexaSmartgomeName, allIseIdDetailsArray, parameterInfo);
            OperateOnDeviceResult result = new() {HomematicAction = OperateOnDeviceActionEnum.None, Result = DeviceActionResultEnum.None, NoFurtherOperation = true};
            return result;
        }

        OperateOnDeviceResult r = new() {HomematicAction = OperateOnDeviceActionEnum.None, Result = DeviceActionResultEnum.UnsupportedTargetSetting};
        return r;
    }

    /// <summary>
    /// Runs device discovery and reports success with HomematicAction None, so
    /// OperateOnHomematicAsync sends nothing afterwards.
    /// </summary>
    private async Task<OperateOnDeviceResult> OperateOnDevice_DeviceDiscovery(IGaldaRelClientLog clientLog, DeviceAction parameterInfo)
    {
        OperateOnDeviceResult result = new() {HomematicAction = OperateOnDeviceActionEnum.None, Result = DeviceActionResultEnum.None};

        // Awaited, so the response follows only after discovery finished; exceptions from it reach
        // Operate's handler.
        await DiscoverHomematic(clientLog, parameterInfo);

        ILogger logger = parameterInfo.Logger;

        logger.LogTrace("Result            : All done. Sending TurnOnConfirmation back");
        return result;
    }

    /// <summary>
    /// Allows the program only for a matching scope, then sets ExecuteHomematicProgram with
    /// ProgramId as the id list.
    /// </summary>
    private OperateOnDeviceResult OperateOnDevice_ProgramDevice(DeviceAction parameterInfo)
    {
        ILogger logger = parameterInfo.Logger;
        string? requestedScope = parameterInfo.Scope;
        bool includeEmptyScopeChannelsForMasterUser = parameterInfo.IncludeEmptyScopeChannelsForMasterUser;

        logger.LogTrace("Gateway-Action    : Operating on program device '{FriendlyName}'", FriendlyName);
        logger.LogTrace("Scopes            : {Scopes}", string.Join(",", Scopes));

        OperateOnDeviceResult result = new();

        // An unscoped program is allowed for a request without scope, or for a scoped request when
        // the master-user flag is set. A scoped program needs the requested scope to be in Scopes,
        // by the set's comparer; e.g. Scopes {kids} rejects an empty request scope.
        if (!Scopes.Any())
        {
            if (!string.IsNullOrEmpty(requestedScope) && !includeEmptyScopeChannelsForMasterUser)
            {
                logger.LogWarning("Result            : Channel scope not valid for request");
                result.Result = DeviceActionResultEnum.UnsupportedTarget;
                return result;
            }
        }
        else if (!Scopes.Contains(requestedScope))
        {
            logger.LogWarning("Result            : Channel scope not valid for request");
            result.Result = DeviceActionResultEnum.UnsupportedTarget;
            return result;
        }

        result.HomematicAction = OperateOnDeviceActionEnum.ExecuteHomematicProgram;
        result.AllIseIds = ProgramId.ToString();

        if (result.Result == DeviceActionResultEnum.None && string.IsNullOrEmpty(result.AllIseIds))
        {
            result.Result = DeviceActionResultEnum.UnsupportedOperation;
        }

        return result;
    }

    /// <summary>
    /// Same scope rules as the program routine. On success the system variable id becomes the id
    /// list, which OperateOnHomematicAsync writes as SetHomematicSystemVariable.
    /// </summary>
    private OperateOnDeviceResult OperateOnDevice_ControllableSysvarDevice(DeviceAction parameterInfo)
    {
        ILogger logger = parameterInfo.Logger;
        string? requestedScope = parameterInfo.Scope;
        bool includeEmptyScopeChannelsForMasterUser = parameterInfo.IncludeEmptyScopeChannelsForMasterUser;

        logger.LogInformation("Gateway-Action    : Operating on controllable system variable device '{FriendlyName}'", FriendlyName);
        logger.LogInformation("Scope             : {Scopes}", string.Join(",", Scopes));

        OperateOnDeviceResult result = new();

        if (!Scopes.Any())
        {
            if (!string.IsNullOrEmpty(requestedScope) && !includeEmptyScopeChannelsForMasterUser)
            {
                logger.LogWarning("Result            : Channel scope not valid for request");
                result.Result = DeviceActionResultEnum.UnsupportedTarget;
                return result;
            }
        }
        else if (!Scopes.Contains(requestedScope))
        {
            logger.LogWarning("Result            : Channel scope not valid for request");
            result.Result = DeviceActionResultEnum.UnsupportedTarget;
            return result;
        }

        result.HomematicAction = OperateOnDeviceActionEnum.SetHomematicSystemVariable;
        result.AllIseIds = SystemVariableIseId.ToString();

        if (result.Result == DeviceActionResultEnum.None && string.IsNullOrEmpty(result.AllIseIds))
        {
            result.Result = DeviceActionResultEnum.UnsupportedOperation;
        }

        return result;
    }

    /// <summary>
    /// Decides whether a channel may be operated for the requested scope. A scoped channel that
    /// passes ScopeAccess with '*' always qualifies. With a scope, an unscoped channel needs the
    /// master-user flag and a scoped one must pass ScopeAccess for the comma-separated scopes.
    /// Without a scope, any unscoped channel qualifies. Operate normalizes null to empty before
    /// this runs.
    /// </summary>
    private bool DeviceScopeIsValid(OperatableChannel operatableChannel, string scope, bool includeEmptyScopeChannelsForMasterUser)
    {
        string[] scopes = scope.Split(',');

        bool deviceCriterion = operatableChannel.HasScopesAssigned() && operatableChannel.ScopeAccess(false, true, "*");

        if (!string.IsNullOrEmpty(scope))
        {
            deviceCriterion = deviceCriterion ||
                              (operatableChannel.HasScopesAssigned() == false && includeEmptyScopeChannelsForMasterUser) ||
                              (operatableChannel.HasScopesAssigned() && operatableChannel.ScopeAccess(false, false, scopes));
        }
        else
        {
            deviceCriterion = deviceCriterion || operatableChannel.HasScopesAssigned() == false;
        }

        return deviceCriterion;
    }

    /// <summary>
    /// Skipped for parameterless requests. Otherwise the attribute's bounds for this request go
    /// with the correction flags to ActionValues, which may set an error in operateOnDeviceResult
    /// that the channel loops check right after.
    /// </summary>
    private static void AutoCorrectValues(DeviceAction parameter,
                                         HomematicPropertyAttribute? propertyAttribute,
                                         OperateOnDeviceResult operateOnDeviceResult)
    {
        if (parameter.IgnoreValueRange)
        {
            return;
        }

        decimal minValue = propertyAttribute.MinimumValue(parameter.DeviceActionRequest);
        decimal maxValue = propertyAttribute.MaximumValue(parameter.DeviceActionRequest);
        bool autoCorrectValueRange = parameter.AutoCorrectValueRange;
        NewValueAutoCorrectionModeEnum newValueCorrectionMode = parameter.NewValueCorrectionMode;
        parameter.ActionValues.AutoCorrectValues(parameter, propertyAttribute, minValue, maxValue, autoCorrectValueRange, operateOnDeviceResult, newValueCorrectionMode);
    }

    /// <summary>
    /// Resets, then sets, the format and prepend fields on the shared DeviceAction for one channel.
    /// Returns false when the channel should be skipped: an empty mode value or an unsupported
    /// request. Because of the reset, each channel in a loop gets its own values.
    /// </summary>
    private static bool EvaluateValueFormatting(DeviceAction parameter, OperatableChannel operatableChannel)
    {
        // Will add more values to the homematic requests
        parameter.PrependIseIds = string.Empty;

        // Values to the ISE-Ids
        parameter.PrependIseIdValues = string.Empty;

        // Format string for all other dependent ISE-Ids
        parameter.ValueFormatString = string.Empty;

        HomematicDeviceActionRequestEnum deviceAction = parameter.DeviceActionRequest;
        ICcuGateway gateway = parameter.Gateway;
        ILogger logger = parameter.Logger;
        HomematicPropertyAttribute? propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;

        //
        // Evaluate some special properties like mode, toggle
        // Additionally add neccessary auto/manu mode values
        //
        switch (deviceAction)
        {
            case HomematicDeviceActionRequestEnum.SetModeRequest:
                // SetMode turns the requested mode into a format string through the attribute; an
                // empty result skips the channel.
                parameter.ValueFormatString = propertyAttribute.ModeValue($"{parameter.Parameters[0]}", operatableChannel, parameter);
                return !string.IsNullOrEmpty(parameter.ValueFormatString);

            case HomematicDeviceActionRequestEnum.TurnOffToggleRequest:
            case HomematicDeviceActionRequestEnum.TurnOnToggleRequest:
                parameter.ValueFormatString = propertyAttribute.ToggleValue(deviceAction, parameter.Instance);
                return true;

            case HomematicDeviceActionRequestEnum.TurnOnRequest:
                parameter.ValueFormatString = propertyAttribute.TurnOnValue;
                return true;

            case HomematicDeviceActionRequestEnum.TurnOffRequest:
                parameter.ValueFormatString = propertyAttribute.TurnOffValue;
                return true;

            case HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest:
            case HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest:
            case HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest:
                parameter.ValueFormatString = propertyAttribute.SetTargetTemperatureValue;
                string autoModeValue = propertyAttribute.AutoModeValue;
                string manuModeValue = propertyAttribute.ManuModeValue;

                // Depending on configuration, a mode datapoint is written before the temperature
                // in the same request: AutoMode prepends the auto datapoint with the auto value,
                // ManuMode the manual one. A channel lacking that datapoint, DontChange, or an
                // unknown setting prepends nothing.
                switch (gateway.ClientConfiguration.HeaterConfiguration.ChangeTemperatureMode)
                {
                    case ThermostateSettingMode.AutoMode:
                        if (!operatableChannel.OperationDatapointIseIds.TryGetValue(OperationDatapointNameEnum.modeAuto, out int modeAutoIseId))
                        {
                            break;
                        }

                        parameter.PrependIseIds = modeAutoIseId.ToString();
                        parameter.PrependIseIdValues = autoModeValue;
                        break;

                    case ThermostateSettingMode.ManuMode:
                        if (!operatableChannel.OperationDatapointIseIds.TryGetValue(OperationDatapointNameEnum.modeManual, out int modeManuIseId))
                        {
                            break;
                        }

                        parameter.PrependIseIds = modeManuIseId.ToString();
                        parameter.PrependIseIdValues = manuModeValue;
                        break;

                    case ThermostateSettingMode.DontChange:
                        break;

                    default:
                        logger.LogWarning("Invalid ChangeTemperatureMode configuration of '{ClientConfigurationChangeTemperatureMode}' detected. Ignored. Temperature Mode remains unchanged", gateway.ClientConfiguration.HeaterConfiguration.ChangeTemperatureMode);
                        break;
                }

                return true;

            case HomematicDeviceActionRequestEnum.SetPercentageRequest:
            case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
            case HomematicDeviceActionRequestEnum.SetRangeValueRequest:
            case HomematicDeviceActionRequestEnum.DecrementRangeValueRequest:
            case HomematicDeviceActionRequestEnum.IncrementRangeValueRequest:
                // All percentage and range requests share the attribute's percentage format.
                parameter.ValueFormatString = propertyAttribute.SetPercentageValue;
                return true;

            case HomematicDeviceActionRequestEnum.SetColorTemperatureRequest:
                parameter.ValueFormatString = propertyAttribute.SetColorTemperatureValue;
                return true;

            case HomematicDeviceActionRequestEnum.SetColorRequest:
                parameter.ValueFormatString = propertyAttribute.SetColorValue;
                return true;

            default:
                // A plain ToggleRequest and other unlisted requests land here, so the channel
                // contributes nothing.
                logger.LogWarning("Invalid DeviceAction of '{DeviceAction}' detected. Ignored. Not operating on this device channel", deviceAction);
                return false;
        }
    }

    /// <summary>
    /// Maps the ten datapoint names that have a matching action; anything else, such as pressShort,
    /// becomes none.
    /// </summary>
    private HomematicDeviceActionEnum OperationDatapointNameToHomematicDeviceAction(OperationDatapointNameEnum operationDatapointName)
    {
        return operationDatapointName switch
               {
                   OperationDatapointNameEnum.turnOn                     => HomematicDeviceActionEnum.turnOn,
                   OperationDatapointNameEnum.turnOff                    => HomematicDeviceActionEnum.turnOff,
                   OperationDatapointNameEnum.setPercentage              => HomematicDeviceActionEnum.setPercentage,
                   OperationDatapointNameEnum.setColorTemperature        => HomematicDeviceActionEnum.setColorTemperature,
                   OperationDatapointNameEnum.setColor                   => HomematicDeviceActionEnum.setColor,
                   OperationDatapointNameEnum.incrementPercentage        => HomematicDeviceActionEnum.incrementPercentage,
                   OperationDatapointNameEnum.decrementPercentage        => HomematicDeviceActionEnum.decrementPercentage,
                   OperationDatapointNameEnum.setTargetTemperature       => HomematicDeviceActionEnum.setTargetTemperature,
                   OperationDatapointNameEnum.incrementTargetTemperature => HomematicDeviceActionEnum.incrementTargetTemperature,
                   OperationDatapointNameEnum.decrementTargetTemperature => HomematicDeviceActionEnum.decrementTargetTemperature,
                   _                                                     => HomematicDeviceActionEnum.none
               };
    }

    /// <summary>
    /// Lists the extra datapoint writes the attribute attaches to an action, as (id, value) text
    /// pairs. The action is the request's own unless a command name is given. A value type missing
    /// from AdditionalDeviceActionValues is skipped, but its datapoint id is looked up first, so a
    /// missing datapoint throws even then.
    /// </summary>
    private IEnumerable<(string, string)> GetAdditionalDeviceActions(DeviceAction parameter, OperatableChannel operatableChannel, OperationDatapointNameEnum useOperationDatapointNameInsteadOfParameter = OperationDatapointNameEnum.none)
    {
        List<(string, string)> result = new();
        HomematicPropertyAttribute? propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;
        HomematicDeviceActionEnum deviceAction = useOperationDatapointNameInsteadOfParameter == OperationDatapointNameEnum.none ? parameter.HomematicDeviceAction : OperationDatapointNameToHomematicDeviceAction(useOperationDatapointNameInsteadOfParameter);
        IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> additionalValues = propertyAttribute.GetAdditionalDeviceActions(deviceAction);

        foreach ((HomematicDeviceActionEnum, HomematicDeviceActionValueType) additionalValue in additionalValues)
        {
            HomematicDeviceActionEnum useDeviceAction = additionalValue.Item1;
            HomematicDeviceActionValueType valueType = additionalValue.Item2;
            int ise = operatableChannel.OperationDatapointIseIds[useDeviceAction.ToOperationDatapointName()];

            if (!parameter.AdditionalDeviceActionValues.ContainsKey(valueType))
            {
                continue;
            }

            string untransformedTargetValue = parameter.AdditionalDeviceActionValues[valueType];
            string transformedTargetValue = propertyAttribute.FormatAdditionalDeviceActionValue(valueType, untransformedTargetValue);
            result.Add(($"{ise}", $"{transformedTargetValue}"));
        }

        return result;
    }

    /// <summary>
    /// Appends this channel's datapoint writes to AllIseIds/AllIseValues. Connected channels form a
    /// group: the selected channel gets the value, the others a LOWER/RAISE/OTHERS setting. A
    /// matching custom command sequence replaces the command entirely. Otherwise prepended mode
    /// writes, the main write and additional actions are appended in that order.
    /// </summary>
    private void TransformCommand(DeviceAction parameter, OperatableChannel operatableChannel, OperateOnDeviceResult operateOnDeviceResult)
    {
        object[] targetValues = parameter.Parameters;
        HomematicDeviceActionRequestEnum deviceAction = parameter.DeviceActionRequest;
        HomematicPropertyAttribute? propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;
        string? instance = parameter.Instance;
        List<IseIdWithValue> newAndModifiedDeviceAction = new();
        bool virtualGroupDevice = false;
        int virtualGroupChannelOrigIise = -1;
        string virtualGroupChannelOrigIseValue = "";

        // Check the Instance and find a fitting channel, then set the virtualGroupDevice to true
        if (operatableChannel.ConnectedChannels.Any())
        {
            // Virtual Group Channel
            // Set VirtualGroupDevice to true to force newValue on dedicated Channel
            // NewValue is already set with the right data type
            List<OperatableChannel> allChannels = operatableChannel.ConnectedChannels.Select(c => c).ToList();
            allChannels.Add(operatableChannel);

            // Without an instance the operated channel is chosen; with one, exactly one channel
            // with instance properties must match. Several matches make SingleOrDefault throw, and
            // none skips the group handling.
            OperatableChannel? selCh = string.IsNullOrEmpty(instance) ? operatableChannel : allChannels.SingleOrDefault(c => c.HasInstancePropertiesFor(instance));

            if (selCh != null)
            {
                // The id comes from the selected channel, while the computed value is looked up
                // under the operated channel's id.
                int selChannelIse = selCh.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()];
                int operatableChannelIse = operatableChannel.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()];
                // NewValueIsIset chooses between the computed ActionValues value and the raw
                // request parameters as input to ValueFormatString.
                string value = parameter.NewValueIsIset ? parameter.ValueFormatString.TryFormat(parameter.ActionValues.GetHomematicSetValue(operatableChannelIse)) : parameter.ValueFormatString.TryFormat(targetValues);

                foreach (OperatableChannel channel in allChannels.OrderBy(c => c.ConnectedChannelIndex))
                {
                    if (channel.ConnectedChannelIndex == selCh.ConnectedChannelIndex)
                    {
                        virtualGroupDevice = true;
                        virtualGroupChannelOrigIise = selChannelIse;
                        virtualGroupChannelOrigIseValue = value;
                        parameter.DeviceOperationValue = value;
                        newAndModifiedDeviceAction.Add(new IseIdWithValue
                                                       {
                                                           IseId = selChannelIse,
                                                           IseValue = value
                                                       });
                    }
                    else
                    {
                        string connectedChannelValue = channel.ValueToSetAsConnectedChannel;
                        string xvalue = "";

                        // Settings are text like 'LOWER=a,RAISE=b,OTHERS=c', with keys matched
                        // ignoring case. A setting without a comma leaves the channel's value
                        // empty, so nothing is written for it. The Substring lengths 6 and 7 strip
                        // the key and '='.
                        if (!string.IsNullOrEmpty(connectedChannelValue) && connectedChannelValue.Contains(','))
                        {
                            string[] settings = connectedChannelValue.Split(",");
                            string valueToSetAsConnectedChannelLower = "";
                            string valueToSetAsConnectedChannelRaiseLower = "";
                            string valueToSetAsConnectedChannelOthers = "";

                            foreach (string setting in settings)
                            {
                                if (setting.StartsWith("LOWER=", StringComparison.OrdinalIgnoreCase))
                                {
                                    string r = setting;
                                    valueToSetAsConnectedChannelLower = r.Substring(6, r.Length - 6);
                                    continue;
                                }

                                if (setting.StartsWith("RAISE=", StringComparison.OrdinalIgnoreCase))
                                {
                                    string r = setting;
                                    valueToSetAsConnectedChannelRaiseLower = r.Substring(6, r.Length - 6);
                                    continue;
                                }

                                if (setting.StartsWith("OTHERS=", StringComparison.OrdinalIgnoreCase))
                                {
                                    string r = setting;
                                    valueToSetAsConnectedChannelOthers = r.Substring(7, r.Length - 7);
                                }
                            }

                            // Decrement requests count as LOWER, increment requests as RAISE, and
                            // all others as UNKNOWN.
                            string increaseDecreaseOrUnknown = deviceAction switch
                                                               {
                                                                   HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
                                                                       or HomematicDeviceActionRequestEnum.DecrementPercentageRequest
                                                                       or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest
                                                                       or HomematicDeviceActionRequestEnum.DecrementRangeValueRequest => "LOWER"
                                                                 , HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
                                                                       or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
                                                                       or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest
                                                                       or HomematicDeviceActionRequestEnum.IncrementRangeValueRequest => "RAISE"
                                                                 , _                                                                   => "UNKNOWN"
                                                               };

                            // The formatted value must be an invariant-culture number, otherwise
                            // parsing throws into Operate's handler.
                            decimal currentValue = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

                            // For absolute values the magnitude decides: below 1 is LOWER, 100 or
                            // more is RAISE, and 1 up to below 100 stays UNKNOWN.
                            if (increaseDecreaseOrUnknown == "UNKNOWN")
                            {
                                increaseDecreaseOrUnknown = currentValue switch
                                                            {
                                                                < 1m                 => "LOWER",
                                                                >= 1m and < 100m => increaseDecreaseOrUnknown,
                                                                _                => "RAISE"
                                                            };
                            }

                            bool isCompatibleValue = increaseDecreaseOrUnknown != "UNKNOWN";
                            // The LOWER or RAISE setting is used only for a known direction with a
                            // value below 0.1 or at least 1; everything else takes OTHERS.
                            // Examples: set 0.05 takes LOWER, set 0.5 takes OTHERS, set 50 takes
                            // OTHERS, set 150 takes RAISE, and an increment to 0.6 takes OTHERS.
                            bool isEquivalentToHalfPercent = isCompatibleValue && (currentValue < 0.1m || currentValue >= 1m);

                            xvalue = isEquivalentToHalfPercent switch
                                     {
                                         true => increaseDecreaseOrUnknown == "LOWER" ? valueToSetAsConnectedChannelLower : valueToSetAsConnectedChannelRaiseLower
                                         , _  => valueToSetAsConnectedChannelOthers
                                     };
                        }

                        int channelIse = channel.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()];
                        string xv = string.IsNullOrEmpty(channel.ValueToSetAsConnectedChannel) ? "" : xvalue;

                        if (!string.IsNullOrEmpty(xv))
                        {
                            newAndModifiedDeviceAction.Add(new IseIdWithValue
                                                           {
                                                               IseId = channelIse,
                                                               IseValue = xv
                                                           });
                        }
                    }
                }
            }
        }

        // Outside a group the operated channel's datapoint is the target, and -1 here means the
        // channel lacks it. DeviceOperationValue is kept as the fallback value that
        // GetReportPropertyValues reports.
        if (!virtualGroupDevice)
        {
            virtualGroupChannelOrigIise = operatableChannel.OperationDatapointIseIds[parameter.HomematicDeviceAction.ToOperationDatapointName()];
            virtualGroupChannelOrigIseValue = parameter.NewValueIsIset ? parameter.ValueFormatString.TryFormat(parameter.ActionValues.GetHomematicSetValue(virtualGroupChannelOrigIise)) : parameter.ValueFormatString.TryFormat(targetValues);
            parameter.DeviceOperationValue = virtualGroupChannelOrigIseValue;
        }

        // Picks the first sequence for this command. On/off requests match regardless of
        // parameter; others need OriginalCommandParameter equal to CommandParameterValue ignoring
        // case, e.g. sequence parameter '75' for a 75 percent request.
        CustomCommandSequence? customCommandSequence = operatableChannel.CustomCommandSequences
                                                                        .Where(ccs => ccs.OriginalCommand.Equals(parameter.HomematicDeviceAction.ToOperationDatapointName()))
                                                                        .FirstOrDefault(ccs => deviceAction == HomematicDeviceActionRequestEnum.TurnOffRequest ||
                                                                                               deviceAction == HomematicDeviceActionRequestEnum.TurnOnRequest ||
                                                                                               ccs.OriginalCommandParameter.Equals(parameter.CommandParameterValue, StringComparison.OrdinalIgnoreCase));
        bool transformed = false;

        if (customCommandSequence != null && customCommandSequence.Valid)
        {
            foreach (CustomCommandSequenceTransformation transformation in customCommandSequence.Transformations.Where(tr => tr.Valid))
            {
                // Transformations naming an unknown command are ignored.
                if (!Enum.TryParse(transformation.Command, out OperationDatapointNameEnum targetCommand))
                {
                    continue;
                }

                int originalIseId = virtualGroupChannelOrigIise;
                // The target datapoint comes from the operated channel and must exist for the
                // named command.
                int tci = operatableChannel.OperationDatapointIseIds[targetCommand];

                // turnOff writes the attribute's off value; turnOn, pressShort and pressLong write
                // its on value; any other command writes the transformation's own parameter.
                string newDeviceOperationValue = transformation.Command switch
                                                 {
                                                     "turnOff"    => propertyAttribute.TurnOffValue,
                                                     "turnOn"     => propertyAttribute.TurnOnValue,
                                                     "pressShort" => propertyAttribute.TurnOnValue,
                                                     "pressLong"  => propertyAttribute.TurnOnValue,
                                                     _            => transformation.CommandParameter
                                                 };

                // In a group, an entry carrying the selected channel's id is retargeted in place;
                // when none has that id any more, the write is added as a new entry.
                if (virtualGroupDevice)
                {
                    IseIdWithValue? changeValue = newAndModifiedDeviceAction.FirstOrDefault(c => c.IseId == originalIseId);
                    if (changeValue == null)
                    {
                        newAndModifiedDeviceAction.Add(new IseIdWithValue
                                                       {
                                                           IseId = tci,
                                                           IseValue = newDeviceOperationValue
                                                       });
                    }
                    else
                    {
                        changeValue.IseId = tci;
                        changeValue.IseValue = newDeviceOperationValue;
                    }
                }
                else
                {
                    operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{tci}" : $",{tci}";
                    operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{newDeviceOperationValue}" : $",{newDeviceOperationValue}";
                }

                // The additional writes for the transformed command follow it, either in the group
                // list or directly in the result.
                IEnumerable<(string Id, string Value)> additionalDeviceActions = GetAdditionalDeviceActions(parameter, operatableChannel, targetCommand);

                foreach ((string id, string value) in additionalDeviceActions)
                {
                    if (virtualGroupDevice)
                    {
                        if (int.TryParse(id, out int iseId))
                        {
                            newAndModifiedDeviceAction.Add(new IseIdWithValue
                                                           {
                                                               IseId = iseId,
                                                               IseValue = value
                                                           });
                        }
                    }
                    else
                    {
                        operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{id}" : $",{id}";
                        operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{value}" : $",{value}";
                    }
                }

                transformed = true;
            }
        }

        // Once any transformation applied, the default path below is skipped for this channel.
        if (transformed)
        {
            return;
        }

        List<IseIdWithValue> newDeviceActionValues = new();

        // Prepended writes come first. Outside a group they are appended right away; in a group
        // they start the list that the group entries follow.
        if (!string.IsNullOrEmpty(parameter.PrependIseIds))
        {
            if (virtualGroupDevice)
            {
                string[] prependIseIdParts = parameter.PrependIseIds.Split(",").ToArray();
                string[] prependIseValueParts = parameter.PrependIseIdValues.Split(",").ToArray();

                for (int i = 0; i < prependIseIdParts.Length; i++)
                {
                    if (int.TryParse(prependIseIdParts[i], out int iseId))
                    {
                        newDeviceActionValues.Add(new IseIdWithValue
                                                  {
                                                      IseId = iseId,
                                                      IseValue = prependIseValueParts[i]
                                                  });
                    }
                }
            }
            else
            {
                operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{parameter.PrependIseIds}" : $",{parameter.PrependIseIds}";
                operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{parameter.PrependIseIdValues}" : $",{parameter.PrependIseIdValues}";
            }
        }

        newDeviceActionValues.AddRange(newAndModifiedDeviceAction);

        // Original id -1: outside a group the channel has nothing to write, while a group still
        // writes its collected entries, without additional actions.
        if (virtualGroupChannelOrigIise == -1)
        {
            if (!virtualGroupDevice)
            {
                return;
            }

            foreach (IseIdWithValue value in newDeviceActionValues)
            {
                operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{value.IseId}" : $",{value.IseId}";
                operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{value.IseValue}" : $",{value.IseValue}";
            }
        }
        else
        {
            // Main write first, then additional actions; a group flushes prepends, group entries
            // and additional actions in that order.
            if (!virtualGroupDevice)
            {
                operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{virtualGroupChannelOrigIise}" : $",{virtualGroupChannelOrigIise}";
                operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{virtualGroupChannelOrigIseValue}" : $",{virtualGroupChannelOrigIseValue}";
            }

            IEnumerable<(string Id, string Value)> additionalDeviceActions = GetAdditionalDeviceActions(parameter, operatableChannel);

            foreach ((string id, string value) in additionalDeviceActions)
            {
                if (virtualGroupDevice)
                {
                    if (int.TryParse(id, out int iseId))
                    {
                        newDeviceActionValues.Add(new IseIdWithValue
                                                  {
                                                      IseId = iseId,
                                                      IseValue = value
                                                  });
                    }
                }
                else
                {
                    operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{id}" : $",{id}";
                    operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{value}" : $",{value}";
                }
            }

            if (!virtualGroupDevice)
            {
                return;
            }

            foreach (IseIdWithValue ya in newDeviceActionValues)
            {
                operateOnDeviceResult.AllIseIds += operateOnDeviceResult.AllIseIds == string.Empty ? $"{ya.IseId}" : $",{ya.IseId}";
                operateOnDeviceResult.AllIseValues += operateOnDeviceResult.AllIseValues == string.Empty ? $"{ya.IseValue}" : $",{ya.IseValue}";
            }
        }
    }

    /// <summary>
    /// Same per-channel steps as the real-device routine, tagged SetHueDatapointValues and without
    /// additional device actions. A channel failing the scope check is skipped, an inoperable one
    /// aborts with UnsupportedTarget, and a correction error aborts with that error.
    /// </summary>
    private OperateOnDeviceResult OperateOnDevice_VirtualHueDevice(DeviceAction parameter)
    {
        OperateOnDeviceResult result = new() {HomematicAction = OperateOnDeviceActionEnum.SetHueDatapointValues};
        bool scopeExists = false;
        ILogger logger = parameter.Logger;
        string? requestedScope = parameter.Scope;
        bool includeEmptyScopeChannelsForMasterUser = parameter.IncludeEmptyScopeChannelsForMasterUser;

        foreach (OperatableChannel operatableChannel in OperatableChannels)
        {
            logger.LogInformation("Operation-Channel : '{OperatableChannelFriendlyName}'", operatableChannel.FriendlyName);
            logger.LogInformation("Scopes            : {OperatableChannelScopes}", string.Join(",", operatableChannel.Scopes));

            if (!DeviceScopeIsValid(operatableChannel, requestedScope, includeEmptyScopeChannelsForMasterUser))
            {
                logger.LogWarning("Result            : Channel scope not valid for request");
                continue;
            }

            scopeExists = true;
            HomematicPropertyAttribute? propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;

            if (!propertyAttribute.CanOperate)
            {
                result.Result = DeviceActionResultEnum.UnsupportedTarget;
                return result;
            }

            AutoCorrectValues(parameter, propertyAttribute, result);

            if (result.Result != DeviceActionResultEnum.None)
            {
                return result;
            }

            if (!EvaluateValueFormatting(parameter, operatableChannel))
            {
                continue;
            }

            TransformCommand(parameter, operatableChannel, result);

            logger.LogInformation("Channel           : {OperatableChannelFriendlyName}", operatableChannel.FriendlyName);
        }

        // Two distinct failures: no channel passed the scope check, or channels passed but
        // produced no id.
        if (!scopeExists)
        {
            result.Result = DeviceActionResultEnum.UnsupportedTarget;
        }

        if (result.Result == DeviceActionResultEnum.None && string.IsNullOrEmpty(result.AllIseIds))
        {
            result.Result = DeviceActionResultEnum.UnsupportedOperation;
        }

        return result;
    }

    /// <summary>
    /// Builds the datapoint writes for a real device over every channel that passes the scope
    /// check. Additional device actions are stored on the DeviceAction for ControlHomematicAsync to
    /// merge.
    /// </summary>
    private OperateOnDeviceResult OperateOnDevice_RealDevice(DeviceAction parameter)
    {
        OperateOnDeviceResult result = new() {HomematicAction = OperateOnDeviceActionEnum.SetHomematicDatapointValues};
        bool scopeExists = false;
        ILogger logger = parameter.Logger;
        string? requestedScope = parameter.Scope;
        bool includeEmptyScopeChannelsForMasterUser = parameter.IncludeEmptyScopeChannelsForMasterUser;
        List<AdditionalDeviceAction>? enrichedAdditionalDevices = null;

        foreach (OperatableChannel operatableChannel in OperatableChannels)
        {
            logger.LogInformation("Operation-Channel : '{OperatableChannelFriendlyName}'", operatableChannel.FriendlyName);
            logger.LogInformation("Scope             : {OperatableChannelScopes}", string.Join(",", operatableChannel.Scopes));

            if (!DeviceScopeIsValid(operatableChannel, requestedScope, includeEmptyScopeChannelsForMasterUser))
            {
                logger.LogWarning("Result            : Channel scope not valid for request");
                continue;
            }

            scopeExists = true;

            HomematicPropertyAttribute? propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;

            // One inoperable accepted channel aborts the whole request, even if earlier channels
            // were already transformed.
            if (!propertyAttribute.CanOperate)
            {
                result.Result = DeviceActionResultEnum.UnsupportedTarget;
                return result;
            }

            // ??= keeps the list from the first accepted channel's attribute; later channels do
            // not add their own.
            enrichedAdditionalDevices ??= propertyAttribute.AdditionalDeviceActions(parameter, operatableChannel.Device.Channels).ToList();

            AutoCorrectValues(parameter, propertyAttribute, result);

            if (result.Result != DeviceActionResultEnum.None)
            {
                return result;
            }

            if (!EvaluateValueFormatting(parameter, operatableChannel))
            {
                continue;
            }

            TransformCommand(parameter, operatableChannel, result);

            logger.LogInformation("Channel           : {OperatableChannelFriendlyName}", operatableChannel.FriendlyName);
        }

        if (!scopeExists)
        {
            result.Result = DeviceActionResultEnum.UnsupportedTarget;
        }

        // A result without ids is still valid when additional actions exist. The null-forgiving
        // access holds because the list is assigned for the first accepted channel; without such a
        // channel Result is already UnsupportedTarget, so && stops first.
        if (result.Result == DeviceActionResultEnum.None && string.IsNullOrEmpty(result.AllIseIds) && !enrichedAdditionalDevices!.Any())
        {
            result.Result = DeviceActionResultEnum.UnsupportedOperation;
        }

        parameter.AdditionalDeviceActions = enrichedAdditionalDevices;

        return result;
    }

    /// <summary>
    /// Despite the name, the result code is DriverInternalError; the reason and the device type are
    /// logged.
    /// </summary>
    private OperateOnDeviceResult UnsupportedOperationResult(ILogger logger, string reason)
    {
        OperateOnDeviceResult returnValue = new() {Result = DeviceActionResultEnum.DriverInternalError};
        logger.LogError("Result            : Error. {Reason}: '{AlexaSmartHomeDeviceType}'", reason, AlexaSmartHomeDeviceType);
        return returnValue;
    }

    /// <summary>
    /// Dispatches on AlexaSmartHomeDeviceType; plain system variables and doorbell event sources
    /// cannot be operated.
    /// </summary>
    private async Task<OperateOnDeviceResult> OperateOnDevice(IGaldaRelClientLog clientLog, DeviceAction parameter)
    {
        ILogger logger = parameter.Logger;
        logger.LogInformation("Gateway-Action    : Operating on devices");

        switch (AlexaSmartHomeDeviceType)
        {
            case AlexaSmartHomeDeviceTypeEnum.VirtualHueDevice:
                return OperateOnDevice_VirtualHueDevice(parameter);

            case AlexaSmartHomeDeviceTypeEnum.VirtualEntertainmentDevice:
                OperateOnDeviceResult veri = await OperateOnDevice_VirtualEntertainmentDeviceAction(parameter);
                return veri;

            case AlexaSmartHomeDeviceTypeEnum.DeviceDiscoveryDevice:
                OperateOnDeviceResult dri = await OperateOnDevice_DeviceDiscovery(clientLog, parameter);
                return dri;

            case AlexaSmartHomeDeviceTypeEnum.ControlSysvarDevice:
                return OperateOnDevice_ControllableSysvarDevice(parameter);

            case AlexaSmartHomeDeviceTypeEnum.ProgramDevice:
                return OperateOnDevice_ProgramDevice(parameter);

            case AlexaSmartHomeDeviceTypeEnum.RealDevice:
                return OperateOnDevice_RealDevice(parameter);

            case AlexaSmartHomeDeviceTypeEnum.SysvarDevice:
            case AlexaSmartHomeDeviceTypeEnum.DoorbellEventSourceDevice:
                return UnsupportedOperationResult(logger, "Invalid operation for DeviceType");

            default:
                return UnsupportedOperationResult(logger, "Unexpected DeviceType");
        }
    }

    #endregion Methods

    #region Constructor

    /// <summary>
    /// Throws on a null provider; the logger's category is the runtime type.
    /// </summary>
    public AlexaSmartHomeDevice(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        Logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Resolves the Alexa event gateway and creates the gateway events for change reports.
    /// </summary>
    private IServiceProvider ServiceProvider { get; }

    private ILogger Logger { get; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Setting a type also marks the device as exposed to Alexa; returns this for chaining.
    /// </summary>
    public AlexaSmartHomeDevice ForDeviceType(AlexaSmartHomeDeviceTypeEnum deviceType)
    {
        AlexaSmartHomeDeviceType = deviceType;
        ExposeToAlexa = true;
        return this;
    }

    /// <summary>
    /// Replaces the list; calling with no arguments gives an empty list.
    /// </summary>
    public AlexaSmartHomeDevice WithDisplayCategories(params AlexaSmartHomeDeviceDisplayCategory[] categories)
    {
        DisplayCategories = categories.ToList();
        return this;
    }

    public AlexaSmartHomeDevice WithApplianceCategories(params AlexaSmartHomeApplianceCategory[] categories)
    {
        ApplianceCategories = categories.ToList();
        return this;
    }

    #endregion Methods

    #region SubClasses

    /// <summary>
    /// Carries either a response string, used for errors and final answers, or, in collect-only
    /// mode, the device result with its DeviceAction. The other members stay unset, which is why
    /// OperateMultiple treats a null or empty string as success.
    /// </summary>
    public class OperateResult
    {
        public OperateResult(string operateResultString)
        {
            OperateResultString = operateResultString;
        }

        public string OperateResultString { get; set; }

        public OperateResult(OperateOnDeviceResult result, DeviceAction parameter)
        {
            OperateOnDeviceResult = result;
            Parameter = parameter;
        }

        public OperateOnDeviceResult OperateOnDeviceResult { get; set; }

        public DeviceAction Parameter { get; set; }
    }

    /// <summary>
    /// Mutable so a custom command transformation can retarget an existing entry's id and value in
    /// place.
    /// </summary>
    private class IseIdWithValue
    {
        public int IseId { get; set; }

        public string IseValue { get; set; }
    }

    #endregion SubClasses
}
