/*
 * Sends one Pushover message as form fields through the shared notification base class. Optional
 * fields that are empty are left out, and the message counts as delivered only when the service
 * confirms it in its JSON answer.
 */
using System.Globalization;
using System.Net.Http;
using DALDANEX.DependencyInjection.Attributes;
using HConnectApiClients.Clients.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace HConnectApiClients.Clients;

/// <summary>
/// Sends Pushover notifications: POST {Pushover:BaseUrl}1/messages.json (form fields of the Pushover message API).
/// </summary>
[AutoRegisterSingleton(typeof(IPushoverApiClient))]
public class PushoverApiClient : NotificationApiClient, IPushoverApiClient
{
    public PushoverApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<PushoverApiClient> logger)
        : base(httpClientFactory, configuration, logger)
    {
    }

    /// <inheritdoc />
    public Task<bool> SendMessageAsync(string applicationToken, string userKey, string message, int priority,
        string url, string urlTitle, string device, string title, string sound)
    {
        // Fields whose value is null or empty are dropped, so unset optional fields are not sent.
        // Priority is always present, e.g. 0 becomes "0".
        var fields = new Dictionary<string, string>
        {
            ["token"] = applicationToken,
            ["user"] = userKey,
            ["message"] = message,
            ["priority"] = priority.ToString(CultureInfo.InvariantCulture),
            ["url"] = url,
            ["url_title"] = urlTitle,
            ["device"] = device,
            ["title"] = title,
            ["sound"] = sound
        }.Where(f => !string.IsNullOrEmpty(f.Value));

        // Success needs "status": 1 in the body. A body that is not JSON makes this check throw
        // inside the base class's try, which reports false.
        return PostAsync("Pushover", "1/messages.json", new FormUrlEncodedContent(fields), body => JObject.Parse(body).Value<int?>("status") == 1);
    }
}
