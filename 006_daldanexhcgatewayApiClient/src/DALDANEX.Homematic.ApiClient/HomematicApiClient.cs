/*
 * Queries the XML-API add-on of a Homematic CCU over HTTP. Each of the three public methods calls
 * one CGI through RequestAsync, which builds the URL and adds Basic authentication when a username
 * is given. It then reads the XML answer into the requested model, and turns HTTP status codes,
 * network failures, timeouts and parse errors into an XmlApiResultStatus. The public methods only
 * check that status and then validate or trim the one value they return. The token methods reject
 * an empty session id before any request is sent.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DALDANEX.Homematic.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;

namespace DALDANEX.Homematic.ApiClient;

/// <summary>
/// Client of the XML-API add-on of a Homematic CCU (http://{host}/addons/xmlapi/).
/// </summary>
internal class HomematicApiClient : IHomematicApiClient
{
    /// <summary>
    /// The named HTTP client used for requests to a CCU.
    /// </summary>
    internal const string HttpClientName = "TrustedCCU";

    /// <summary>
    /// The answer of the XML-API 2.x to a request with a missing or unknown session id.
    /// </summary>
    private const string NotAuthenticatedElement = "not_authenticated";

    /// <summary>
    /// Set on each client in RequestAsync, so a CCU that does not answer ends as RemoteNotFound
    /// after about ten seconds.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

    private readonly IHttpClientFactory _httpClientFactory;

    public HomematicApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc />
    public async Task<XmlApiInstalledVersionResult> GetXmlApiVersion(string host, string username, string password)
    {
        var (status, version) = await RequestAsync<XmlApiVersion>(host, "version.cgi", null, username, password);

        if (status != XmlApiResultStatus.Ok)
        {
            return new XmlApiInstalledVersionResult { ResultStatus = status };
        }

        // Parsing uses the invariant culture and allows only a decimal point, so "1.22" gives 1.22
        // on any machine culture. An empty or missing value, a sign or a thousands separator gives
        // InvalidResponse.
        return decimal.TryParse(version.Value?.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var installedVersion)
            ? new XmlApiInstalledVersionResult { ResultStatus = XmlApiResultStatus.Ok, InstalledVersion = installedVersion }
            : new XmlApiInstalledVersionResult { ResultStatus = XmlApiResultStatus.InvalidResponse };
    }

    /// <inheritdoc />
    public async Task<XmlApiTokenListResult> GetRegisteredTokens(string host, string sid, string username, string password)
    {
        // Checked before any request, so a null or empty session id never reaches the CCU.
        if (string.IsNullOrEmpty(sid))
        {
            return new XmlApiTokenListResult { ResultStatus = XmlApiResultStatus.SidIllegalFormat };
        }

        var (status, tokenList) = await RequestAsync<XmlApiTokenList>(host, "tokenlist.cgi", new Dictionary<string, string> { { "sid", sid } }, username, password);

        return status != XmlApiResultStatus.Ok
            ? new XmlApiTokenListResult { ResultStatus = status }
            : new XmlApiTokenListResult { ResultStatus = XmlApiResultStatus.Ok, Tokens = tokenList.Tokens };
    }

    /// <inheritdoc />
    public async Task<XmlApiCreateTokenResult> CreateXmlApiToken(string description, string host, string sid, string username, string password)
    {
        if (string.IsNullOrEmpty(sid))
        {
            return new XmlApiCreateTokenResult { ResultStatus = XmlApiResultStatus.SidIllegalFormat };
        }

        var (status, token) = await RequestAsync<XmlApiToken>(host, "tokenregister.cgi", new Dictionary<string, string> { { "sid", sid }, { "desc", description } }, username, password);

        if (status != XmlApiResultStatus.Ok)
        {
            return new XmlApiCreateTokenResult { ResultStatus = status };
        }

        // A blank token in an otherwise valid answer counts as InvalidResponse; otherwise the
        // token is trimmed, e.g. " abc\n" becomes "abc".
        return string.IsNullOrWhiteSpace(token.Token)
            ? new XmlApiCreateTokenResult { ResultStatus = XmlApiResultStatus.InvalidResponse }
            : new XmlApiCreateTokenResult { ResultStatus = XmlApiResultStatus.Ok, Token = token.Token.Trim() };
    }

    /// <summary>
    /// Requests a CGI of the XML-API and reads its answer.
    /// </summary>
    /// <typeparam name="T">The model of the answer.</typeparam>
    /// <param name="host">The host name or address of the CCU.</param>
    /// <param name="cgi">The name of the CGI.</param>
    /// <param name="query">The query parameters, or null.</param>
    /// <param name="username">The user of the CCU authentication, empty if it is not enabled.</param>
    /// <param name="password">The password of the CCU authentication.</param>
    /// <returns>The result status and, if it is <see cref="XmlApiResultStatus.Ok"/>, the answer.</returns>
    private async Task<(XmlApiResultStatus Status, T Result)> RequestAsync<T>(string host, string cgi, IDictionary<string, string> query, string username, string password)
        where T : class
    {
        var requestUri = $"http://{host}/addons/xmlapi/{cgi}";
        if (query != null && query.Count > 0)
        {
            // Keys and values are percent-escaped and a null value becomes empty. For example, sid
            // "a b" and desc "x&y" give "?sid=a%20b&desc=x%26y", so blanks or ampersands cannot
            // split the query.
            requestUri += "?" + string.Join("&", query.Select(q => $"{Uri.EscapeDataString(q.Key)}={Uri.EscapeDataString(q.Value ?? string.Empty)}"));
        }

        var httpClient = _httpClientFactory.CreateClient(HttpClientName);
        httpClient.Timeout = RequestTimeout;

        using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
        if (!string.IsNullOrEmpty(username))
        {
            // The header value is the Base64 of the UTF-8 text "username:password". With an empty
            // username no header is sent at all, even if a password is given.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }

        try
        {
            using var response = await httpClient.SendAsync(request);

            // 404, 401 and 403 are handled before the general success check, so they get their own
            // statuses instead of InvalidResponse.
            switch (response.StatusCode)
            {
                case HttpStatusCode.NotFound:
                    return (XmlApiResultStatus.XmlApiNotInstalled, null);
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return (XmlApiResultStatus.NotAuthenticated, null);
            }

            if (!response.IsSuccessStatusCode)
            {
                return (XmlApiResultStatus.InvalidResponse, null);
            }

            await using var stream = await response.Content.ReadAsStreamAsync();
            using var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            var serializer = new XmlSerializer(typeof(T));

            // CanDeserialize positions the reader on the root element and compares it with the
            // root expected for T. On a mismatch, LocalName below still names that root.
            if (serializer.CanDeserialize(reader))
            {
                return (XmlApiResultStatus.Ok, (T)serializer.Deserialize(reader));
            }

            // A not_authenticated root means a missing or unknown session id; any other unexpected
            // root, e.g. an error element, is InvalidResponse.
            return reader.LocalName == NotAuthenticatedElement
                ? (XmlApiResultStatus.NotAuthenticated, null)
                : (XmlApiResultStatus.InvalidResponse, null);
        }
        catch (HttpRequestException)
        {
            return (XmlApiResultStatus.RemoteNotFound, null);
        }
        catch (TaskCanceledException)
        {
            // The timeout set above surfaces as TaskCanceledException, so a CCU that answers too
            // late is treated like one that cannot be reached.
            return (XmlApiResultStatus.RemoteNotFound, null);
        }
        catch (XmlException)
        {
            return (XmlApiResultStatus.InvalidResponse, null);
        }
        catch (InvalidOperationException)
        {
            // XmlSerializer wraps errors that occur while reading the body into
            // InvalidOperationException. So a matching root whose content does not fit T also ends
            // as InvalidResponse.
            return (XmlApiResultStatus.InvalidResponse, null);
        }
    }
}
