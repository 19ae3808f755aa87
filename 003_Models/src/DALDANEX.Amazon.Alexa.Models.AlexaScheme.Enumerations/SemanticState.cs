namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// Alexa semantic states ("Alexa.States.{name}").
    /// </summary>
    public enum SemanticState
    {
        Open,
        Closed
    }
}
