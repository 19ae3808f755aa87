namespace GaldaRel.Models.Controller
{
    /// <summary>
    /// The payload of an event sent to the Alexa Event Gateway.
    /// </summary>
    public interface IAlexaEventPayload
    {
    }
}
