/*
 * Several members share one numeric value. For such values, ToString may return any of the shared
 * names, and AlexaApiValue looks up the attribute by that name. Each alias therefore carries the
 * same API value as its canonical member, so every name of a value resolves to one string.
 */
namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// The property names of an interface (properties.supported[].name). Members with another spelling
    /// have the value of the member they stand for; the default member is powerState.
    /// </summary>
    public enum AlexaInterfaceCapabilityName
    {
        /// <summary>
        /// The canonical members take the values 0 to 12 in this order.
        /// </summary>
        powerState,
        brightness,
        [AlexaApiValue("color")]
        Color,
        [AlexaApiValue("colorTemperatureInKelvin")]
        ColorTemperatureInKelvin,
        percentage,
        targetSetpoint,
        thermostatMode,
        temperature,
        [AlexaApiValue("mode")]
        Mode,
        /// <summary>
        /// The member name differs from its API value: this one is written as "rangeValue".
        /// </summary>
        [AlexaApiValue("rangeValue")]
        rangeAction,
        /// <summary>
        /// Written as "toggleState", not as its name.
        /// </summary>
        [AlexaApiValue("toggleState")]
        toggleAction,
        [AlexaApiValue("connectivity")]
        Connectivity,

        /// <summary>
        /// Without this attribute, ToString returning "PowerState" would be sent as is instead of
        /// "powerState".
        /// </summary>
        [AlexaApiValue("powerState")]
        PowerState = powerState,
        [AlexaApiValue("powerState")]
        Powerstate = powerState,
        [AlexaApiValue("powerState")]
        Power = powerState,
        [AlexaApiValue("brightness")]
        Brightness = brightness,
        [AlexaApiValue("color")]
        hue_saturation_brightness = Color,
        [AlexaApiValue("colorTemperatureInKelvin")]
        ColorTemperature = ColorTemperatureInKelvin,
        [AlexaApiValue("percentage")]
        Percentage = percentage,
        [AlexaApiValue("targetSetpoint")]
        TargetSetpoint = targetSetpoint,
        [AlexaApiValue("thermostatMode")]
        ThermostatMode = thermostatMode,
        /// <summary>
        /// This alias reads differently from its target but still resolves to "thermostatMode".
        /// </summary>
        [AlexaApiValue("thermostatMode")]
        state = thermostatMode,
        [AlexaApiValue("temperature")]
        Temperature = temperature,
        /// <summary>
        /// This alias resolves to "temperature".
        /// </summary>
        [AlexaApiValue("temperature")]
        root = temperature,
        [AlexaApiValue("mode")]
        modeAction = Mode
    }
}
