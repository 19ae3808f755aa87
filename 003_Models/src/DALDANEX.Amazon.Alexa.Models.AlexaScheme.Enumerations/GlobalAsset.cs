namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// Assets of the Alexa global catalog, used as friendly names.
    /// </summary>
    public enum GlobalAsset
    {
        [AlexaApiValue("Alexa.Setting.Opening")]
        AlexaSetting_Opening,
        [AlexaApiValue("Alexa.Setting.Closed")]
        AlexaSetting_Closed,
        [AlexaApiValue("Alexa.Setting.OpeningClosing")]
        AlexaSetting_OpeningClosing
    }
}
