/*
 * Maps each Alexa Smart Home interface to its namespace string in the Alexa API through an
 * AlexaApiValue attribute. The first fourteen members take the implicit values 0 to 13. The
 * members after them are aliases: each reuses one of those values and repeats that member's
 * string, so an alias compares equal to its target and carries the same text.
 */
namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// The Alexa Smart Home interfaces. The members named "...Interface", "Alexa..." and "Light..." are older
    /// spellings; they have the value of the member they stand for.
    /// </summary>
    public enum AlexaSmartHomeInterface
    {
        /// <summary>
        /// Values follow declaration order, so inserting or reordering a member in this block
        /// shifts every later number.
        /// </summary>
        [AlexaApiValue("Alexa.PowerController")]
        PowerController,
        [AlexaApiValue("Alexa.BrightnessController")]
        BrightnessController,
        [AlexaApiValue("Alexa.ColorController")]
        ColorController,
        [AlexaApiValue("Alexa.ColorTemperatureController")]
        ColorTemperatureController,
        [AlexaApiValue("Alexa.PercentageController")]
        PercentageController,
        /// <summary>
        /// This member gets its own value, 5, and no other member shares the
        /// Alexa.PowerLevelController string.
        /// </summary>
        [AlexaApiValue("Alexa.PowerLevelController")]
        PowerLevelControllerInterface,
        [AlexaApiValue("Alexa.ThermostatController")]
        ThermostatController,
        [AlexaApiValue("Alexa.TemperatureSensor")]
        TemperatureSensor,
        [AlexaApiValue("Alexa.ModeController")]
        ModeController,
        [AlexaApiValue("Alexa.RangeController")]
        RangeController,
        [AlexaApiValue("Alexa.ToggleController")]
        ToggleController,
        /// <summary>
        /// This member gets its own value, 11, and no alias shares it.
        /// </summary>
        [AlexaApiValue("Alexa.ChannelController")]
        ChannelControllerInterface,
        [AlexaApiValue("Alexa.EndpointHealth")]
        EndpointHealth,
        [AlexaApiValue("Alexa.DoorbellEventSource")]
        DoorbellEventSource,

        /// <summary>
        /// Every alias repeats the text of the member it equals, so a lookup that resolves a value
        /// to either field name finds the same string. A switch can't list an alias and its target
        /// as separate cases, because the values are equal.
        /// </summary>
        [AlexaApiValue("Alexa.PowerController")]
        PowerControllerInterface = PowerController,
        [AlexaApiValue("Alexa.PowerController")]
        AlexaPowerControllerInterface = PowerController,
        [AlexaApiValue("Alexa.BrightnessController")]
        BrightnessControllerInterface = BrightnessController,
        [AlexaApiValue("Alexa.BrightnessController")]
        AlexaBrightnessControllerInterface = BrightnessController,
        [AlexaApiValue("Alexa.BrightnessController")]
        LightBrightnessController = BrightnessController,
        [AlexaApiValue("Alexa.ColorController")]
        LightColorController = ColorController,
        [AlexaApiValue("Alexa.ColorTemperatureController")]
        AlexaColorTemperatureControllerInterface = ColorTemperatureController,
        [AlexaApiValue("Alexa.PercentageController")]
        PercentageControllerInterface = PercentageController,
        [AlexaApiValue("Alexa.RangeController")]
        RangeControllerInterface = RangeController,
        /// <summary>
        /// ConnectivityInterface equals EndpointHealth (12), so it carries the Alexa.EndpointHealth
        /// text.
        /// </summary>
        [AlexaApiValue("Alexa.EndpointHealth")]
        ConnectivityInterface = EndpointHealth
    }
}
