using Newtonsoft.Json;

namespace GaldaRel.Models;

/// <summary>
/// The header of a result returned to Alexa (Smart Home API v2 responses and the device discovery response).
/// </summary>
public class AlexaResultHeader
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AlexaResultHeader"/> class with a new message id.
    /// </summary>
    /// <param name="resultNamespace">The namespace of the result.</param>
    /// <param name="name">The name of the result.</param>
    /// <param name="payloadVersion">The payload version ("2" or "3").</param>
    public AlexaResultHeader(AlexaResultNamespace resultNamespace, AlexaResultName name, string payloadVersion)
    {
        Namespace = resultNamespace switch
        {
            AlexaResultNamespace.AlexaConnectedHomeDiscovery => payloadVersion == "3" ? "Alexa.Discovery" : "Alexa.ConnectedHome.Discovery",
            _ => "Alexa.ConnectedHome.Control"
        };
        Name = name.ToResponseString(payloadVersion);
        PayloadVersion = payloadVersion;
        MessageId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Gets the namespace (e.g. "Alexa.ConnectedHome.Control").
    /// </summary>
    [JsonProperty("namespace")]
    public string Namespace { get; }

    /// <summary>
    /// Gets the name (e.g. "TurnOnConfirmation").
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; }

    /// <summary>
    /// Gets the payload version.
    /// </summary>
    [JsonProperty("payloadVersion")]
    public string PayloadVersion { get; }

    /// <summary>
    /// Gets the message id.
    /// </summary>
    [JsonProperty("messageId")]
    public string MessageId { get; }
}
