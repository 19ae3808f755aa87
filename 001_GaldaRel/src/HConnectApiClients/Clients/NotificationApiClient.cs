using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace HConnectApiClients.Clients;

/// <summary>
/// Posts notifications to a web service at the setting {service}:BaseUrl (the part the Pushover and IFTTT clients share).
/// </summary>
public abstract class NotificationApiClient
{
    private IHttpClientFactory HttpClientFactory { get; }

    private IConfiguration Configuration { get; }

    private ILogger Logger { get; }

    protected NotificationApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger logger)
    {
        HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Posts the content to {service}:BaseUrl + path; true when the service answers with success and <paramref name="accepted"/> (if given) accepts the body.
    /// </summary>
    protected async Task<bool> PostAsync(string service, string path, HttpContent content, Func<string, bool> accepted = null)
    {
        var baseUrl = Configuration[$"{service}:BaseUrl"];
        if (string.IsNullOrEmpty(baseUrl))
        {
            Logger.LogWarning("{Service} notification not sent: setting '{Service}:BaseUrl' is missing", service, service);
            return false;
        }

        try
        {
            using var httpClient = HttpClientFactory.CreateClient();
            using var response = await httpClient.PostAsync(new Uri(new Uri(baseUrl), path), content);
            var body = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode && (accepted == null || accepted(body)))
            {
                return true;
            }

            Logger.LogWarning("{Service} notification not accepted ({StatusCode}): {Body}", service, (int)response.StatusCode, body);
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "{Service} notification could not be sent", service);
        }

        return false;
    }
}
