/*
 * Holds a client's louvre settings as bound from configuration; every action defaults to NONE and
 * every percentage to null.
 */
using GaldaRel.ClientConfiguration.Enumerations;

namespace GaldaRel.Models.Configuration
{
    /// <summary>
    /// Die Einstellungen eines Clients für Rollläden und Jalousien (Abschnitt <c>LouvreConfiguration</c>).
    /// </summary>
    public class LouvreConfiguration
    {
        #region properties

        /// <summary>
        /// Each direction pairs an action with an optional percentage value.
        /// </summary>
        public LouvreDeviceAction DeviceActionOnLower { get; set; } = LouvreDeviceAction.NONE;
        public int? LowerPercentageValue { get; set; }
        public LouvreDeviceAction DeviceActionOnRaise { get; set; } = LouvreDeviceAction.NONE;
        public int? RaisePercentageValue { get; set; }

        /// <summary>
        /// The lamella settings mirror the louvre actions, with their own percentages.
        /// </summary>
        public LouvreLamellaDeviceAction LamellaModeLower { get; set; } = LouvreLamellaDeviceAction.NONE;
        public int? LowerLamellaPercentageValue { get; set; }
        public LouvreLamellaDeviceAction LamellaModeRaise { get; set; } = LouvreLamellaDeviceAction.NONE;
        public int? RaiseLamellaPercentageValue { get; set; }

        #endregion
    }
}
