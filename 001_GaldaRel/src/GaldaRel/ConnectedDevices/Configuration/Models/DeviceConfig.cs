/*
 * Requests one configuration of type T from the CCU over HTTP, or from a request delegate, or
 * takes it from a file cache; it checks the answer, turns the body into a UTF-8 stream that is
 * also written to the cache file, and deserializes that stream when asked. The calls depend on
 * each other's fields: SetupHttpClient or SetupDelegate and the With… methods first, then
 * GetConfigurationAsync, which sets _response or _requestException. CheckHttpGetResult,
 * GetRequestResult and PopulateConfigurationStreamAsync read those two fields, and
 * GetConfiguration reads the Stream that population fills. When StreamIsFromCache is set, the
 * request and population do nothing and the check reports success.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.Homematic.Api;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// A request for one device configuration of type <typeparamref name="T"/> and the configuration it delivered.
/// XML and Rega streams are read with <see cref="XmlSerializer"/> (a Rega answer without its trailing
/// <c>&lt;xml&gt;&lt;exec&gt;…</c> part), JSON streams with Json.NET.
/// </summary>
/// <typeparam name="T">The type of the configuration.</typeparam>
public class DeviceConfig<T> : IDeviceConfig where T : class, new()
{
    /// <summary>
    /// The start of the trailer tclrega.exe appends to the output of every script.
    /// </summary>
    private const string RegaTrailerStart = "<xml><exec>";

    /// <summary>
    /// Stays null on the delegate path; GetConfigurationAsync checks the delegate first, so it is
    /// only needed when no delegate is set.
    /// </summary>
    private HttpClient _httpClient;
    private Uri _baseAddress;
    private string _endpoint = "";
    /// <summary>
    /// Keyed by name, so a second value for the same name replaces the first; empty values never
    /// get in.
    /// </summary>
    private readonly Dictionary<string, string> _queryParameters = new();
    private HttpContent _content;
    /// <summary>
    /// When set, this takes precedence over the HTTP client in GetConfigurationAsync.
    /// </summary>
    private Func<string, Task<HttpResponseMessage>> _requestDelegate;
    private string _delegateArgument;
    /// <summary>
    /// At most one of this and _requestException is set by a request; both stay null for the file
    /// cache or before the request.
    /// </summary>
    private HttpResponseMessage _response;
    private Exception _requestException;
    /// <summary>
    /// Kept so GetDeviceConfigStreamError reports the same message the check produced; null until
    /// CheckHttpGetResult runs.
    /// </summary>
    private GetDeviceConfigurationResult _checkResult;
    private bool _useEmptyConfiguration;
    /// <summary>
    /// Holds the deserialized result, so later calls to GetConfiguration return the same object
    /// without reading the stream again.
    /// </summary>
    private object _configuration;

    #region Settings

    public ILogger Logger { get; set; }
    public DeviceConfigTypeEnum ConfigType { get; set; }
    public DeviceConfigStreamTypeEnum DeviceConfigStreamType { get; set; }

    /// <summary>
    /// The file of the file cache for this configuration.
    /// </summary>
    public string CacheFilename { get; set; }

    /// <summary>
    /// The encoding of <see cref="Stream"/>.
    /// </summary>
    public Encoding Encoding { get; set; }

    /// <summary>
    /// True, if <see cref="Stream"/> is the file cache (no request is made).
    /// </summary>
    public bool StreamIsFromCache { get; set; }

    /// <summary>
    /// The configuration stream.
    /// </summary>
    public Stream Stream { get; set; }

    /// <summary>
    /// What the request does (for logs and messages).
    /// </summary>
    public string ActionString { get; set; }

    public string NotFoundErrorMessage { get; set; }
    public string OthersErrorMessage { get; set; }
    public DeviceConfigApiStateEnum NotFoundApiResult { get; set; }
    public DeviceConfigApiStateEnum UnauthorizedApiResult { get; set; }
    public DeviceConfigApiStateEnum OthersApiResult { get; set; }
    public IGaldaRelClientLogger ClientLogger { get; set; }

    /// <summary>
    /// The configuration of the program.
    /// </summary>
    public IConfiguration AppConfiguration { get; set; }

    #endregion

    #region Request

    /// <inheritdoc />
    public string ConfigStreamBaseUrl => _baseAddress?.ToString() ?? "";

    /// <inheritdoc />
    public string ConfigStreamEndpoint => _endpoint;

    /// <inheritdoc />
    public HttpClientMethodEnum ConfigStreamEndpointMethod { get; private set; } = HttpClientMethodEnum.Unknown;

    /// <summary>
    /// Example: endpoint "config/devicelist.cgi" with {sid: "abc"} gives
    /// "config/devicelist.cgi?sid=abc"; it is relative and resolved against the client's
    /// BaseAddress.
    /// </summary>
    private string RequestUri => QueryHelpers.AddQueryString(_endpoint, _queryParameters);

    /// <inheritdoc />
    public IDeviceConfig SetupHttpClient(IHttpClientFactory httpClientFactory, HttpClientMethodEnum method, Uri baseAddress, string endpoint, int timeoutSeconds)
    {
        _httpClient = httpClientFactory.CreateClient("TrustedCCU");
        _httpClient.BaseAddress = baseAddress;
        // A request that runs past this timeout ends in a TaskCanceledException, which the check
        // below maps to a timeout state.
        _httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        _baseAddress = baseAddress;
        _endpoint = endpoint ?? "";
        ConfigStreamEndpointMethod = method;
        return this;
    }

    /// <inheritdoc />
    public IDeviceConfig WithQueryParameter(string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            _queryParameters[name] = value;
        }

        return this;
    }

    /// <inheritdoc />
    public IDeviceConfig WithBasicAuthentication(string username, string password)
    {
        // Calling this before SetupHttpClient, or with an empty username, sets no header. Example:
        // "admin" and "pw" give "Basic YWRtaW46cHc=".
        if (_httpClient != null && !string.IsNullOrEmpty(username))
        {
            var credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{username}:{password}"));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }

        return this;
    }

    /// <inheritdoc />
    public IDeviceConfig WithContent(HttpContent content)
    {
        _content = content;
        return this;
    }

    /// <inheritdoc />
    public IDeviceConfig SetupDelegate(Func<string, Task<HttpResponseMessage>> requestDelegate, string argument)
    {
        _requestDelegate = requestDelegate;
        _delegateArgument = argument;
        // With a delegate, the reported endpoint is the delegate's method name, so failures and
        // logs name it; the method is always reported as Get.
        _endpoint = requestDelegate?.Method.Name ?? "";
        ConfigStreamEndpointMethod = HttpClientMethodEnum.Get;
        return this;
    }

    /// <inheritdoc />
    public async Task GetConfigurationAsync()
    {
        // With a cache stream no request is made, so _response stays null and population skips as
        // well.
        if (StreamIsFromCache)
        {
            return;
        }

        Logger?.LogDebug("{Action}", ActionString);
        ClientLogger?.Log(LogEntryActionTypeEnum.DeviceDiscovery, ActionString);
        try
        {
            if (_requestDelegate != null)
            {
                _response = await _requestDelegate(_delegateArgument);
                return;
            }

            // Thrown inside the try, so a missing setup is recorded like any other failed request
            // and reported as service unavailable.
            if (_httpClient == null)
            {
                throw new InvalidOperationException($"The request of {ConfigType} is not set up");
            }

            // Only Post sends a POST; Unknown and Get send a GET. Content set by WithContent is
            // attached either way.
            var request = new HttpRequestMessage(ConfigStreamEndpointMethod == HttpClientMethodEnum.Post ? HttpMethod.Post : HttpMethod.Get, RequestUri)
            {
                Content = _content
            };
            _response = await _httpClient.SendAsync(request);
        }
        catch (Exception e)
        {
            // The exception is not rethrown; the check and GetRequestResult report it from this
            // field.
            _requestException = e;
            Logger?.LogWarning("{Action} failed: {Message}", ActionString, e.Message);
        }
    }

    /// <inheritdoc />
    public DeviceConfigRequestResult GetRequestResult()
    {
        // a request without response is reported as the response it amounts to (timeout, service unavailable)
        var response = _response ?? new HttpResponseMessage(_requestException is TaskCanceledException ? HttpStatusCode.RequestTimeout : HttpStatusCode.ServiceUnavailable)
        {
            ReasonPhrase = _requestException?.Message,
            RequestMessage = new HttpRequestMessage(ConfigStreamEndpointMethod == HttpClientMethodEnum.Post ? HttpMethod.Post : HttpMethod.Get,
                                                    _baseAddress != null ? new Uri(_baseAddress, RequestUri) : null)
        };

        return new DeviceConfigRequestResult { DeviceConfig = this, HttpResponseMessage = response };
    }

    /// <inheritdoc />
    public Task<GetDeviceConfigurationResult> CheckHttpGetResult()
    {
        // Stored for GetDeviceConfigStreamError before it is returned.
        _checkResult = CheckResult();
        return Task.FromResult(_checkResult);
    }

    private GetDeviceConfigurationResult CheckResult()
    {
        // A cache stream or any 2xx status counts as success.
        if (StreamIsFromCache || _response?.IsSuccessStatusCode == true)
        {
            return new GetDeviceConfigurationResult { IsSuccessResult = true, DeviceConfigApiState = DeviceConfigApiStateEnum.Success, DeviceConfigApiErrorMessage = "" };
        }

        // Any failed delegate answer still succeeds, with UseEmptyStream telling the caller to
        // populate an empty configuration.
        if (_requestDelegate != null)
        {
            // a configuration from a delegate (the virtual Hue devices of the backend) is optional: it is empty then
            Logger?.LogWarning("{Action} delivered nothing ({Status}). An empty configuration is used", ActionString,
                _response?.StatusCode.ToString() ?? _requestException?.Message);
            return new GetDeviceConfigurationResult { IsSuccessResult = true, DeviceConfigApiState = DeviceConfigApiStateEnum.Success, DeviceConfigApiErrorMessage = "", UseEmptyStream = true };
        }

        if (_response == null)
        {
            // A timeout wins over the stream type; any other missing response is a port error for
            // Rega streams and a network failure otherwise.
            var state = _requestException is TaskCanceledException ? DeviceConfigApiStateEnum.RequestTimeout
                : DeviceConfigStreamType == DeviceConfigStreamTypeEnum.Rega ? DeviceConfigApiStateEnum.RegaPortError8181
                : DeviceConfigApiStateEnum.NetworkFailure;
            return new GetDeviceConfigurationResult
            {
                IsSuccessResult = false,
                DeviceConfigApiState = state,
                DeviceConfigApiErrorMessage = $"{NotFoundErrorMessage} [{_requestException?.Message}]"
            };
        }

        // Example: 403 gives UnauthorizedApiResult with OthersErrorMessage and an error text like
        // "message [403 Forbidden]"; 500 gives OthersApiResult.
        var (apiState, message) = _response.StatusCode switch
        {
            HttpStatusCode.NotFound => (NotFoundApiResult, NotFoundErrorMessage),
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => (UnauthorizedApiResult, OthersErrorMessage),
            _ => (OthersApiResult, OthersErrorMessage)
        };

        return new GetDeviceConfigurationResult
        {
            IsSuccessResult = false,
            DeviceConfigApiState = apiState,
            DeviceConfigApiErrorMessage = $"{message} [{(int)_response.StatusCode} {_response.ReasonPhrase}]"
        };
    }

    /// <inheritdoc />
    public async Task PopulateConfigurationStreamAsync(bool useEmptyStream)
    {
        // The cache receives a serialized new T, but Stream is left unset; GetConfiguration then
        // returns a new T because of the flag.
        if (useEmptyStream)
        {
            _useEmptyConfiguration = true;
            WriteFileCache(SerializeEmptyConfiguration());
            return;
        }

        if (StreamIsFromCache || _response == null)
        {
            return;
        }

        var content = await _response.Content.ReadAsByteArrayAsync();
        var charset = _response.Content.Headers.ContentType?.CharSet;
        // JSON honours the response charset and falls back to UTF-8; XML and Rega ignore the
        // header and use the Encoding property or Latin-1.
        var encoding = DeviceConfigStreamType == DeviceConfigStreamTypeEnum.Json
            ? (string.IsNullOrEmpty(charset) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(charset))
            : Encoding ?? System.Text.Encoding.Latin1;
        // The trailer is cut before caching, so the cache file holds only the payload.
        var text = CutRegaTrailer(encoding.GetString(content));

        // Re-encoded as UTF-8 and Encoding set to match, so GetConfiguration decodes the same text
        // that was cached.
        Stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
        Encoding = System.Text.Encoding.UTF8;
        WriteFileCache(text);
    }

    private void WriteFileCache(string text)
    {
        if (string.IsNullOrEmpty(CacheFilename))
        {
            return;
        }

        // Only IO and access errors are logged and ignored; any other exception propagates.
        try
        {
            File.WriteAllText(CacheFilename, text, System.Text.Encoding.UTF8);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Logger?.LogWarning("The file cache {File} could not be written: {Message}", CacheFilename, e.Message);
        }
    }

    private string SerializeEmptyConfiguration()
    {
        // The empty configuration uses the stream's own format, so the cache file can be read back
        // like a real answer.
        if (DeviceConfigStreamType == DeviceConfigStreamTypeEnum.Json)
        {
            return JsonConvert.SerializeObject(new T());
        }

        using var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, new T());
        return writer.ToString();
    }

    /// <inheritdoc />
    public string GetDeviceConfigStreamError()
        => $"{ActionString}: {_checkResult?.DeviceConfigApiErrorMessage ?? OthersErrorMessage}";

    #endregion

    #region Configuration

    /// <inheritdoc />
    public object GetConfiguration(out DeviceConfigStreamFailure failure)
    {
        failure = null;
        // The empty flag is checked first, so it wins over any stream; the new T is created once
        // and reused.
        if (_useEmptyConfiguration)
        {
            return _configuration ??= new T();
        }

        if (_configuration != null)
        {
            return _configuration;
        }

        // Reached when the request failed or returned nothing and population returned early.
        if (Stream == null)
        {
            failure = Failure(OthersApiResult, $"{ActionString}: no configuration was received");
            return null;
        }

        try
        {
            string text;
            using (var reader = new StreamReader(Stream, Encoding ?? System.Text.Encoding.UTF8))
            {
                // Cutting again covers cache files that still end with the trailer; text without
                // it is returned unchanged.
                text = CutRegaTrailer(reader.ReadToEnd());
            }

            // The reader has disposed the stream, so it is dropped; later calls return
            // _configuration instead.
            Stream = null;
            _configuration = DeviceConfigStreamType == DeviceConfigStreamTypeEnum.Json
                ? JsonConvert.DeserializeObject<T>(text)
                : new XmlSerializer(typeof(T)).Deserialize(new StringReader(text));
            // A JSON body of "null" deserializes to null; a failure is set but null is still
            // returned.
            if (_configuration == null)
            {
                failure = Failure(OthersApiResult, $"{ActionString}: the configuration is empty");
            }

            return _configuration;
        }
        catch (Exception e) when (e is InvalidOperationException or JsonException or XmlException or IOException)
        {
            // XmlSerializer wraps parse errors in an InvalidOperationException, so the inner
            // message is logged when there is one.
            Logger?.LogError("{Action}: the configuration could not be read: {Message}", ActionString, e.InnerException?.Message ?? e.Message);
            failure = Failure(DeviceConfigStreamType == DeviceConfigStreamTypeEnum.Rega ? DeviceConfigApiStateEnum.RegaError : OthersApiResult,
                $"{ActionString}: the configuration could not be read [{e.InnerException?.Message ?? e.Message}]");
            return null;
        }
    }

    private DeviceConfigStreamFailure Failure(DeviceConfigApiStateEnum state, string error)
        => DeviceConfigStreamFailure.CreateIfFailed(true, state, ConfigStreamBaseUrl, ConfigStreamEndpoint, error, ConfigStreamEndpointMethod);

    /// <summary>
    /// Cuts the trailer tclrega.exe appends to a script's output off a Rega answer.
    /// </summary>
    private string CutRegaTrailer(string text)
    {
        if (DeviceConfigStreamType != DeviceConfigStreamTypeEnum.Rega)
        {
            return text;
        }

        // LastIndexOf keeps any earlier occurrence inside the payload; "<a/><xml><exec>…" becomes
        // "<a/>", and text without the marker stays whole.
        var trailerIndex = text.LastIndexOf(RegaTrailerStart, StringComparison.Ordinal);
        return trailerIndex >= 0 ? text[..trailerIndex] : text;
    }

    #endregion
}
