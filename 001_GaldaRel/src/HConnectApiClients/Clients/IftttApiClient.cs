/*
 * Fires an IFTTT webhook event by posting three string values as JSON through the shared
 * notification base class. The base class supplies the base URL and reports success as a boolean.
 */
using System.Net.Http;
using System.Text;
using DALDANEX.DependencyInjection.Attributes;
using HConnectApiClients.Clients.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace HConnectApiClients.Clients;

/// <summary>
/// Triggers IFTTT webhook events: POST {Ifttt:BaseUrl}trigger/{event}/with/key/{key} with the JSON body {value1, value2, value3}.
/// </summary>
[AutoRegisterSingleton(typeof(IIftttApiClient))]
public class IftttApiClient : NotificationApiClient, IIftttApiClient
{
    public IftttApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<IftttApiClient> logger)
        : base(httpClientFactory, configuration, logger)
    {
    }

    /// <inheritdoc />
    public Task<bool> TriggerEventAsync(string apiKey, string eventname, string value1, string value2, string value3)
    {
        // Event name and key are escaped so that characters such as '/' cannot change the path,
        // and null becomes empty. The body has the form {"value1":…,"value2":…,"value3":…}.
        return PostAsync("Ifttt", $"trigger/{Uri.EscapeDataString(eventname ?? string.Empty)}/with/key/{Uri.EscapeDataString(apiKey ?? string.Empty)}",
            new StringContent(JsonConvert.SerializeObject(new { value1, value2, value3 }), Encoding.UTF8, "application/json"));
    }
}
