namespace GaldaRel.Enums;

/// <summary>
/// The names of configuration sections: <see cref="Configuration"/> holds the settings of a client
/// (see <see cref="GaldaRel.Models.HConnectClientConfiguration"/>), the other names are its sub sections.
/// </summary>
public enum ConfigSectionNamesEnum
{
    Configuration,
    HeaterConfiguration,
    LouvreConfiguration,
    RemoteControlConfig,
    RoomThermostateHandling,
    HomematicTrades,
    SystemRoomNames,
    SystemFunctionNames,
    ProblemWords,
    WherePrefixes,
    NameReversals,
    IgnoreChannelPatterns,
    SpecialRoomDeviceConfiguration,
    CustomCommandSequences,
    ConfigurationPrograms,
    ConfigurationCustomChannelOptions,
    ConfigurationQueryVariablesOptions,
    ConfigurationControlVariablesOptions,
    VirtualEntertainmentDevices,
    EntertainmentChannels,
    ConfigurationHomematicEventsOptions,
    ConfigurationIftttApiKeysOptions,
    ConfigurationIftttEventsOptions,
    ConfigurationPushoverApiKeysOptions,
    ConfigurationPushoverEventsOptions,
    ConfigurationSmsRecipientsOptions,
    ConfigurationSmsEventsOptions,
    ConfigurationDoorbellEventsOptions
}
