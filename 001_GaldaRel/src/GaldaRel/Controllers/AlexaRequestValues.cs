/*
 * Holds the payload version plus an optional Alexa directive header and endpoint that shape a
 * response. The V2 factory leaves the header and endpoint null, while V3 and the three-argument
 * constructor fill them in.
 */
using GaldaRel.Models.Controller;
using DALDANEX.Amazon.Alexa.Models.Events;

namespace GaldaRel.Controllers;

public class AlexaRequestValues
{
    public string? PayloadVersion { get; set; }

    public AlexaDirectiveHeader? AlexaDirectiveHeader { get; set; }

    public SmartHomeRequestEndpoint? SmartHomeRequestEndpoint { get; set; }

    /// <summary>
    /// Version "2" carries no header or endpoint, so any code reading these properties must handle
    /// null.
    /// </summary>
    public static AlexaRequestValues V2()
    {
        return new AlexaRequestValues
        {
            PayloadVersion = "2",
            SmartHomeRequestEndpoint = null,
            AlexaDirectiveHeader = null
        };
    }

    public static AlexaRequestValues V3(AlexaDirectiveHeader header, SmartHomeRequestEndpoint endpoint)
    {
        // Creates alexa controller action context
        return new AlexaRequestValues
        {
            PayloadVersion = "3",
            SmartHomeRequestEndpoint = endpoint,
            AlexaDirectiveHeader = header
        };
    }


    public AlexaRequestValues()
    {
    }

    /// <summary>
    /// Unlike V3, the header is not passed in here; it is built from the correlation token alone.
    /// </summary>
    public AlexaRequestValues(string payloadVersion, SmartHomeRequestEndpoint endpoint, string correlationToken)
    {
        PayloadVersion = payloadVersion;
        SmartHomeRequestEndpoint = endpoint;
        AlexaDirectiveHeader = new AlexaDirectiveHeader(correlationToken);
    }
}
