using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.Homematic.Api;

namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// A request for one device configuration from the CCU (or another source) and the configuration it delivered.
/// </summary>
public interface IDeviceConfig
{
    /// <summary>
    /// The format of the configuration stream.
    /// </summary>
    DeviceConfigStreamTypeEnum DeviceConfigStreamType { get; }

    /// <summary>
    /// The base address the configuration is requested from.
    /// </summary>
    string ConfigStreamBaseUrl { get; }

    /// <summary>
    /// The endpoint (path) the configuration is requested from.
    /// </summary>
    string ConfigStreamEndpoint { get; }

    /// <summary>
    /// The HTTP method of the request.
    /// </summary>
    HttpClientMethodEnum ConfigStreamEndpointMethod { get; }

    /// <summary>
    /// Sets up the HTTP request of the configuration.
    /// </summary>
    /// <param name="httpClientFactory">The factory of the HTTP client ("TrustedCCU").</param>
    /// <param name="method">The HTTP method.</param>
    /// <param name="baseAddress">The base address.</param>
    /// <param name="endpoint">The endpoint (path).</param>
    /// <param name="timeoutSeconds">The timeout of the request in seconds.</param>
    IDeviceConfig SetupHttpClient(IHttpClientFactory httpClientFactory, HttpClientMethodEnum method, Uri baseAddress, string endpoint, int timeoutSeconds);

    /// <summary>
    /// Adds a query parameter to the request; a parameter without value is left out.
    /// </summary>
    IDeviceConfig WithQueryParameter(string name, string value);

    /// <summary>
    /// Sends the request with basic authentication; without user name none is sent.
    /// </summary>
    IDeviceConfig WithBasicAuthentication(string username, string password);

    /// <summary>
    /// Sends the content with the request.
    /// </summary>
    IDeviceConfig WithContent(HttpContent content);

    /// <summary>
    /// Gets the configuration through a delegate instead of an own HTTP request.
    /// </summary>
    /// <param name="requestDelegate">The delegate that requests the configuration.</param>
    /// <param name="argument">The argument of the delegate.</param>
    IDeviceConfig SetupDelegate(Func<string, Task<HttpResponseMessage>> requestDelegate, string argument);

    /// <summary>
    /// Requests the configuration.
    /// </summary>
    Task GetConfigurationAsync();

    /// <summary>
    /// Gets the response of the request.
    /// </summary>
    DeviceConfigRequestResult GetRequestResult();

    /// <summary>
    /// Checks the response of the request.
    /// </summary>
    Task<GetDeviceConfigurationResult> CheckHttpGetResult();

    /// <summary>
    /// Takes the configuration stream from the response (and writes it to the file cache).
    /// </summary>
    /// <param name="useEmptyStream">True: an empty configuration is used instead of the response.</param>
    Task PopulateConfigurationStreamAsync(bool useEmptyStream);

    /// <summary>
    /// Gets the error message of a failed request.
    /// </summary>
    string GetDeviceConfigStreamError();

    /// <summary>
    /// Reads the configuration from its stream.
    /// </summary>
    /// <param name="failure">The failure, if the configuration could not be read; otherwise null.</param>
    /// <returns>The configuration, or null.</returns>
    object GetConfiguration(out DeviceConfigStreamFailure failure);
}
