using System.Net;
using Newtonsoft.Json;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// An address and port the webhost listens on
/// </summary>
public class WebHostBinding
{
    /// <summary>
    /// The address to listen on
    /// </summary>
    [JsonIgnore]
    public IPAddress ListenAddress { get; set; } = IPAddress.Any;

    /// <summary>
    /// The port to listen on
    /// </summary>
    public int ListenPort { get; set; }

    /// <summary>
    /// Indicates if the binding uses https with the configured certificate
    /// </summary>
    public bool UseSsl { get; set; }

    /// <summary>
    /// Writes the address as text under the name ListenAddress. It has no setter, so deserializing
    /// leaves ListenAddress at IPAddress.Any.
    /// </summary>
    [JsonProperty(nameof(ListenAddress))]
    private string ListenAddressText => ListenAddress.ToString();
}
