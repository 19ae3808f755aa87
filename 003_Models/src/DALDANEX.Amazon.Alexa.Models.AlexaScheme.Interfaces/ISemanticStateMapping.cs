namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces
{
    /// <summary>
    /// A state mapping of the semantics of a capability.
    /// </summary>
    public interface ISemanticStateMapping
    {
    }
}
