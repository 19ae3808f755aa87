/*
 * Models the outcome of a device configuration request, and the record of a failed config stream
 * call. CreateIfFailed returns null unless the call failed. Otherwise it copies the call details
 * into a new failure record and derives the port from the base URL. WithMissingStreamResult can
 * then add one more value by changing that same record.
 */
using System;
using System.Net.Http;
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.ConnectedDevices.Configuration.Models;

namespace GaldaRel.ConnectedDevices.Configuration.Models;

[Serializable]
public class DeviceConfigRequestResult
{
    public IDeviceConfig                 DeviceConfig        { get; set; }
    public HttpResponseMessage           HttpResponseMessage { get; set; }
}

[Serializable]
public class DeviceConfigStreamFailure
{
    public DeviceConfigApiStateEnum      ConfigStreamStatus   { get; set; }
    public string                        CcuPort              { get; private set; }
    public string                        ConfigStreamBaseUrl  { get; private set; }
    public string                        ConfigStreamEndpoint { get; private set; }
    public string                        ConfigStreamErrorMessage { get; private set; }
    public HttpClientMethodEnum          ConfigStreamEndpointMethod { get; private set; }
    public string                        MissingStreamResult  { get; set; }

    /// <summary>
    /// Sets the value on this instance and returns it, so it can be chained after CreateIfFailed;
    /// that result may be null, so callers need a null check first.
    /// </summary>
    public DeviceConfigStreamFailure WithMissingStreamResult(string result)
    {
        MissingStreamResult = result;
        return this;
    }

    /// <summary>
    /// Forces creation through CreateIfFailed, the only place the private-set properties get their
    /// values.
    /// </summary>
    private DeviceConfigStreamFailure() { }
    
    public static DeviceConfigStreamFailure CreateIfFailed(bool                     failed,
                                                           DeviceConfigApiStateEnum statusCode,
                                                           string                   baseUrl,
                                                           string                   endpoint,
                                                           string                   error,
                                                           HttpClientMethodEnum     method)
    {
        if (!failed)
        {
            return null;
        }
        
        var url = "0";

        try
        {
            var uri = new Uri(baseUrl);
            url = uri.Port.ToString();
        } catch (Exception) { }

        return new DeviceConfigStreamFailure
        {
            CcuPort                    = url,
            ConfigStreamEndpoint       = endpoint,
            ConfigStreamBaseUrl        = baseUrl,
            ConfigStreamEndpointMethod = method,
            ConfigStreamErrorMessage   = error,
            ConfigStreamStatus         = statusCode
        };
    }
}
