/*
 * Posts an XML-RPC document to a CCU over HTTP and maps the outcome to a string: the response body
 * on success, or a marker text or null otherwise. Each call creates its own named HTTP client with
 * the per-call timeout and adds optional Basic credentials and extra headers. Request and response
 * are logged at a level chosen by the trace flag.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DALDANEX.DependencyInjection.Attributes;
using HConnectApiClients.Clients.Interfaces;
using Microsoft.Extensions.Logging;

namespace HConnectApiClients.Clients;

/// <summary>
/// Posts XML-RPC method calls to the RPC interfaces of a CCU (HTTP client "TrustedCCU").
/// </summary>
[AutoRegisterSingleton(typeof(IXmlRpcApiClient))]
public class XmlRpcApiClient : IXmlRpcApiClient
{
    private IHttpClientFactory HttpClientFactory { get; }

    private ILogger Logger { get; }

    public XmlRpcApiClient(IHttpClientFactory httpClientFactory, ILogger<XmlRpcApiClient> logger)
    {
        HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<string> PostAsync(string url, string authorizationUsername, string authorizationPassword, string xml,
        IDictionary<string, string> additionalHeaders, int timeoutMilliseconds, bool isInitOrDeInit,
        bool enableTrace = false, string traceIdentifier = "")
    {
        // With enableTrace the exchange is logged at Information; otherwise it is logged only at
        // Trace.
        var logLevel = enableTrace ? LogLevel.Information : LogLevel.Trace;
        using var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
        httpClient.Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(xml, Encoding.UTF8, "text/xml")
        };
        // Basic credentials are sent only when a username is given, and a null password becomes an
        // empty one. Example: user "u" and password "p" give "u:p", which is "dTpw" in Base64.
        if (!string.IsNullOrEmpty(authorizationUsername))
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{authorizationUsername}:{authorizationPassword}"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }
        foreach (var header in additionalHeaders ?? new Dictionary<string, string>())
        {
            // Headers are added without validation, so values the typed header parser would reject
            // are still sent.
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        try
        {
            Logger.Log(logLevel, "[{TraceIdentifier}] XML-RPC request to {Url}: {Xml}", traceIdentifier, url, xml);
            using var response = await httpClient.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            Logger.Log(logLevel, "[{TraceIdentifier}] XML-RPC response ({StatusCode}) from {Url}: {Body}", traceIdentifier, (int)response.StatusCode, url, body);

            // 401 and 403 are checked before IsSuccessStatusCode so that they return the distinct
            // marker "UNAUTHORIZED" rather than null.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return "UNAUTHORIZED";
            }

            if (!response.IsSuccessStatusCode)
            {
                Logger.LogWarning("[{TraceIdentifier}] XML-RPC request to {Url} failed with status {StatusCode}", traceIdentifier, url, (int)response.StatusCode);
                return null;
            }

            return body;
        }
        catch (HttpRequestException e) when (isInitOrDeInit && e.HttpRequestError == HttpRequestError.ConnectionError)
        {
            // Only for init or de-init calls does a connection error return "UNAVAILABLE"; in all
            // other calls it falls through to the general handler below.
            Logger.Log(logLevel, "[{TraceIdentifier}] XML-RPC interface at {Url} is not available: {Message}", traceIdentifier, url, e.Message);
            return "UNAVAILABLE";
        }
        catch (Exception e)
        {
            // Every other failure, including a timeout, is logged as a warning and returns null.
            Logger.LogWarning("[{TraceIdentifier}] XML-RPC request to {Url} failed: {Message}", traceIdentifier, url, e.Message);
            return null;
        }
    }
}
