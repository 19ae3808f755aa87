namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// Alexa semantic actions ("Alexa.Actions.{name}").
    /// </summary>
    public enum SemanticAction
    {
        Open,
        Close,
        Raise,
        Lower
    }
}
