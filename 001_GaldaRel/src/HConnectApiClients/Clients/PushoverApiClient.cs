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
public class PushoverApiClient : IPushoverApiClient
{
    private IHttpClientFactory HttpClientFactory { get; }

    private IConfiguration Configuration { get; }

    private ILogger Logger { get; }

    public PushoverApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<PushoverApiClient> logger)
    {
        HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<bool> SendMessageAsync(string applicationToken, string userKey, string message, int priority,
        string url, string urlTitle, string device, string title, string sound)
    {
        var baseUrl = Configuration["Pushover:BaseUrl"];
        if (string.IsNullOrEmpty(baseUrl))
        {
            Logger.LogWarning("Pushover message not sent: setting 'Pushover:BaseUrl' is missing");
            return false;
        }

        var fields = new Dictionary<string, string>
        {
            ["token"] = applicationToken,
            ["user"] = userKey,
            ["message"] = message,
            ["priority"] = priority.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["url"] = url,
            ["url_title"] = urlTitle,
            ["device"] = device,
            ["title"] = title,
            ["sound"] = sound
        }.Where(f => !string.IsNullOrEmpty(f.Value));

        try
        {
            using var httpClient = HttpClientFactory.CreateClient();
            using var response = await httpClient.PostAsync(new Uri(new Uri(baseUrl), "1/messages.json"), new FormUrlEncodedContent(fields));
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode || JObject.Parse(body).Value<int?>("status") != 1)
            {
                Logger.LogWarning("Pushover message not accepted ({StatusCode}): {Body}", (int)response.StatusCode, body);
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "Pushover message could not be sent");
            return false;
        }
    }
}
