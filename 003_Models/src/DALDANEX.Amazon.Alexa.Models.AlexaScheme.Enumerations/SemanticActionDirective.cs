namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// The directive a semantic action is mapped to. Select, SetValue and AdjustValue are other names
    /// of SetMode, SetRangeValue and AdjustRangeValue.
    /// </summary>
    public enum SemanticActionDirective
    {
        SetMode,
        SetRangeValue,
        AdjustRangeValue,
        TurnOn,
        TurnOff,

        [AlexaApiValue("SetMode")]
        Select = SetMode,
        [AlexaApiValue("SetRangeValue")]
        SetValue = SetRangeValue,
        [AlexaApiValue("AdjustRangeValue")]
        AdjustValue = AdjustRangeValue
    }
}
