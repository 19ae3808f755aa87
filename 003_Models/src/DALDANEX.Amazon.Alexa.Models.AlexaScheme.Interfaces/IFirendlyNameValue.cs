namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces
{
    /// <summary>
    /// The value of a friendly name.
    /// </summary>
    public interface IFirendlyNameValue
    {
    }
}
