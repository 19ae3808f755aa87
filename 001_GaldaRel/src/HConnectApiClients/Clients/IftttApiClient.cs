using System.Net.Http;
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
public class IftttApiClient : IIftttApiClient
{
    private IHttpClientFactory HttpClientFactory { get; }

    private IConfiguration Configuration { get; }

    private ILogger Logger { get; }

    public IftttApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<IftttApiClient> logger)
    {
        HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<bool> TriggerEventAsync(string apiKey, string eventname, string value1, string value2, string value3)
    {
        var baseUrl = Configuration["Ifttt:BaseUrl"];
        if (string.IsNullOrEmpty(baseUrl))
        {
            Logger.LogWarning("IFTTT event not triggered: setting 'Ifttt:BaseUrl' is missing");
            return false;
        }

        var body = JsonConvert.SerializeObject(new { value1, value2, value3 });
        var path = $"trigger/{Uri.EscapeDataString(eventname ?? string.Empty)}/with/key/{Uri.EscapeDataString(apiKey ?? string.Empty)}";

        try
        {
            using var httpClient = HttpClientFactory.CreateClient();
            using var response = await httpClient.PostAsync(new Uri(new Uri(baseUrl), path),
                new StringContent(body, System.Text.Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                Logger.LogWarning("IFTTT event '{Eventname}' not accepted ({StatusCode})", eventname, (int)response.StatusCode);
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "IFTTT event '{Eventname}' could not be triggered", eventname);
            return false;
        }
    }
}
