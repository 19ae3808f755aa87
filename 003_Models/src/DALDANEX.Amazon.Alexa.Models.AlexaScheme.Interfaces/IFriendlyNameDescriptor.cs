namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces
{
    /// <summary>
    /// A friendly name (text or asset).
    /// </summary>
    public interface IFriendlyNameDescriptor
    {
    }
}
