namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// The directive a semantic action is mapped to. Select, SetValue and AdjustValue are other names
    /// of SetMode, SetRangeValue and AdjustRangeValue.
    /// </summary>
    public enum SemanticActionDirective
    {
        [AlexaApiValue("SetMode")]
        SetMode,
        [AlexaApiValue("SetRangeValue")]
        SetRangeValue,
        [AlexaApiValue("AdjustRangeValue")]
        AdjustRangeValue,
        [AlexaApiValue("TurnOn")]
        TurnOn,
        [AlexaApiValue("TurnOff")]
        TurnOff,

        [AlexaApiValue("SetMode")]
        Select = SetMode,
        [AlexaApiValue("SetRangeValue")]
        SetValue = SetRangeValue,
        [AlexaApiValue("AdjustRangeValue")]
        AdjustValue = AdjustRangeValue
    }
}
