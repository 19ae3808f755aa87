/*
 * Lists result names in three blocks, each numbered in declaration order: error names,
 * confirmation names, and other response names.
 */
namespace GaldaRel.Models
{
    public enum AlexaResultName
    {
        /// <summary>
        /// The nine error names take the values 0 to 8, so inserting a member anywhere shifts every
        /// later value.
        /// </summary>
        ValueOutOfRangeError,
        NoSuchTargetError,
        TargetOfflineError,
        BridgeOfflineError,
        InvalidAccessTokenError,
        UnsupportedTargetSettingError,
        UnsupportedTargetError,
        UnsupportedOperationError,
        DriverInternalError,

        /// <summary>
        /// The confirmation names take the values 9 to 27.
        /// </summary>
        QueryStateConfirmation,
        ChangeChannelConfirmation,
        TurnOnConfirmation,
        TurnOffConfirmation,
        SetModeConfirmation,
        SetThermostateModeConfirmation,
        SetTurnOnToggleConfirmation,
        SetTurnOffToggleConfirmation,
        IncrementTargetTemperatureConfirmation,
        DecrementTargetTemperatureConfirmation,
        SetTargetTemperatureConfirmation,
        SetPercentageConfirmation,
        IncrementPercentageConfirmation,
        DecrementPercentageConfirmation,
        SetRangeConfirmation,
        IncrementRangeConfirmation,
        DecrementRangeConfirmation,
        SetColorTemperatureConfirmation,
        SetColorConfirmation,

        /// <summary>
        /// The remaining eight members take the values 28 to 35.
        /// </summary>
        DeferredResponse,
        DeferredQueryStateResponse,
        DiscoverAppliances,
        GetHomematicChannels,
        GetHomematicVariables,
        GetHomematicChannelsIgnoredByRule,
        GetHomematicChannelsIgnoredNotSupported,
        GetEntertainmentDeviceChannels
    }
}
