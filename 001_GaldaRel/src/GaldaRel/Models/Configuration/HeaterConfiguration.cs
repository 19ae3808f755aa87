/*
 * Holds a client's heater and thermostat settings as bound from configuration; any property the
 * section leaves out keeps its initializer default.
 */
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Models.Configuration
{
    /// <summary>
    /// Die Einstellungen eines Clients für Heizungen und Thermostate (Abschnitt <c>HeaterConfiguration</c>).
    /// </summary>
    public class HeaterConfiguration
    {
        #region properties

        /// <summary>
        /// Der Modus, in den ein Thermostat beim Ändern der Solltemperatur geschaltet wird.
        /// </summary>
        public ThermostateSettingMode ChangeTemperatureMode { get; set; } = ThermostateSettingMode.DontChange;

        /// <summary>
        /// The utterance pattern uses named placeholders, while the description pattern uses a
        /// composite-format index {0}, so they are filled in different ways.
        /// </summary>
        public string BoostingUtterance { get; set; } = "Boost";
        public string BoostingUtterancePattern { get; set; } = "{name} {boostingUtterance}";
        public string BoostingDescriptionPattern { get; set; } = "Boost: {0}";
        public bool AddBoostingForHeaters { get; set; }

        /// <summary>
        /// Nullable: null means no default temperature is configured.
        /// </summary>
        public decimal? DefaultEcoTemperature { get; set; }
        public decimal? DefaultComfortTemperature { get; set; }

        /// <summary>
        /// Each mode setting pairs an enum with a nullable value that stays null unless configured.
        /// </summary>
        public TemperatureSettingMode TemperatureSettingOnAutoMode { get; set; } = TemperatureSettingMode.PRG;
        public decimal? TemperatureSettingOnAutoModeValue { get; set; }

        public ThermostateSettingMode ThermostateSettingOnEcoMode { get; set; } = ThermostateSettingMode.DontChange;
        public TemperatureSettingMode TemperatureSettingOnEcoMode { get; set; } = TemperatureSettingMode.ECO;
        public decimal? TemperatureSettingOnEcoModeValue { get; set; }

        public TemperatureSettingMode TemperatureSettingOnHeatMode { get; set; } = TemperatureSettingMode.COMFORT;
        public decimal? TemperatureSettingOnHeatModeValue { get; set; }

        /// <summary>
        /// Turning on and turning off each have their own thermostat mode, temperature mode and
        /// value.
        /// </summary>
        public ThermostateSettingMode ThermostateSettingOnTurnOn { get; set; } = ThermostateSettingMode.DontChange;
        public TemperatureSettingMode ThermostateTemperatureSettingOnTurnOn { get; set; } = TemperatureSettingMode.ON;
        public decimal? ThermostateTemperatureSettingOnTurnOnValue { get; set; }

        public ThermostateSettingMode ThermostateSettingOnTurnOff { get; set; } = ThermostateSettingMode.DontChange;
        public TemperatureSettingMode ThermostateTemperatureSettingOnTurnOff { get; set; } = TemperatureSettingMode.OFF;
        public decimal? ThermostateTemperatureSettingOnTurnOffValue { get; set; }

        #endregion
    }
}
