namespace DALDANEX.Amazon.Alexa.Models.Events.Interfaces
{
    /// <summary>
    /// The header of an Alexa directive, response or event.
    /// </summary>
    public interface IAlexaDirectiveHeader
    {
    }
}
