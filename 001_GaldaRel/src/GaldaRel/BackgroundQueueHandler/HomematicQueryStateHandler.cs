/*
 * Answers a deferred Alexa state query in two steps. Prepare stores the request model on the
 * instance; HandleQueryStateRequestAsync then reads the device state through OperateSingle and
 * forwards the reported properties to the Alexa Event Gateway. The model is state of the instance,
 * so Prepare must run first, and one instance serves one request at a time. A missing gateway or
 * device, a failed state read and a report without properties are each logged and end the call
 * without sending an event.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.Models.Events;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Controller;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// Handles a deferred Alexa ReportState request: reads the state of the device from the CCU and sends it
/// as StateReport (a <see cref="AlexaEventGatewayEventType.DeferredChangeReport"/>) with the correlation token to the Alexa Event Gateway.
/// </summary>
public class HomematicQueryStateHandler : IHomematicQueryStateHandler
{
    private IServiceProvider ServiceProvider { get; }

    private ILogger Logger { get; }

    /// <summary>
    /// Set by Prepare and read by HandleQueryStateRequestAsync; null until Prepare has run.
    /// </summary>
    private QueryStateRequestModel Model { get; set; }

    public HomematicQueryStateHandler(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        Logger = ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger<HomematicQueryStateHandler>();
    }

    /// <inheritdoc />
    public IHomematicQueryStateHandler Prepare(QueryStateRequestModel model)
    {
        Model = model ?? throw new ArgumentNullException(nameof(model));
        return this;
    }

    /// <inheritdoc />
    public async Task HandleQueryStateRequestAsync()
    {
        // This check also covers a call without Prepare, since Model is then null.
        if (Model?.Gateway == null || Model.SmartHomeDevice == null)
        {
            Logger.LogWarning("QueryState of '{ApplianceId}@{Account}' not handled: gateway or device missing", Model?.ApplianceId, Model?.AccountName);
            return;
        }

        var gateway = Model.Gateway;
        var configuration = gateway.ClientConfiguration;
        // Payload version 3, and a directive header carrying the request's correlation token, are
        // passed to OperateSingle together with the query.
        var requestValues = new AlexaRequestValues { PayloadVersion = "3", AlexaDirectiveHeader = new AlexaDirectiveHeader(Model.CorrellationToken) };

        string stateReport;
        try
        {
            stateReport = await Model.SmartHomeDevice.OperateSingle(ServiceProvider.GetRequiredService<IGaldaRelClientLog>(), ServiceProvider.GetRequiredService<IHttpClientFactory>(), gateway,
                                                                    HomematicDeviceActionRequestEnum.QueryStateRequest, "", false, configuration.MasterUserScope,
                                                                    configuration.IncludeChannelsWithoutScope, configuration.ConfigurationControlVariablesOptions, requestValues, new object[1]);
        }
        catch (Exception e)
        {
            // An exception from reading the state is logged and swallowed, so no StateReport is
            // sent for this request.
            Logger.LogError(e, "QueryState of '{ApplianceId}@{Account}' failed: the state could not be read", Model.ApplianceId, Model.AccountName);
            return;
        }

        // the response text keeps its ISO timeOfSample (JObject.Parse would turn it into a DateTime and back into a culture text)
        var properties = JsonConvert.DeserializeObject<JObject>(stateReport, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })?["context"]?["properties"]?.ToObject<List<AlexaResponseReportProperties>>();
        // Null when the response has no context.properties array; the raw response text is then
        // logged in place of the report.
        if (properties == null)
        {
            Logger.LogWarning("QueryState of '{ApplianceId}@{Account}' failed: {Result}", Model.ApplianceId, Model.AccountName, stateReport);
            return;
        }

        // The event carries the account and connected account id, the appliance id, the
        // correlation token that ties it to the original request, the read properties as context,
        // and an empty payload with cause None.
        var alexaEvent = ServiceProvider.NewAlexaGatewayEvent(AlexaEventGatewayEventType.DeferredChangeReport)
                                        .For(Model.AccountName, Model.ConnectedAccountId)
                                        .OfApplianceId(Model.ApplianceId)
                                        .WithCorrellationToken(Model.CorrellationToken)
                                        .WithContext(properties)
                                        .WithPayload(AlexaEventCauseType.None, new { });

        var result = await ServiceProvider.GetRequiredService<IAlexaEventGateway>().SendEventAsync(false, alexaEvent);

        // The gateway's status is only logged; a failed send is not retried here.
        Logger.LogDebug("StateReport of '{ApplianceId}@{Account}' sent: {Status}", Model.ApplianceId, Model.AccountName, result.Status);
    }
}
