namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces
{
    /// <summary>
    /// The payload of the directive an action of the semantics is mapped to.
    /// </summary>
    public interface ISemanticActionMappingDirectivePayload
    {
    }
}
