namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities
{
    /// <summary>
    /// A preset of a RangeController instance (an element of configuration.presets).
    /// </summary>
    public interface IPreset
    {
    }
}
