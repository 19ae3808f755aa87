namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces
{
    /// <summary>
    /// The configuration of a controller capability (capability.configuration).
    /// </summary>
    public interface IAlexaControllerConfiguration
    {
    }
}
