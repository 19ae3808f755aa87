namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// The datapoint types whose values are kept in the state cache. The member names are the datapoint TYPE names
/// of the CCU (state list, events), because the cache parses those names into this enum.
/// </summary>
public enum PersistedDeviceChannelDatapointType
{
    /// <summary>
    /// Members must match the CCU type strings exactly, because cache entries are kept only when
    /// the name parses. Renaming a member drops its datapoints from the cache.
    /// </summary>
    STATE,
    LEVEL,
    LEVEL_REAL,
    LEVEL_SLATS,
    SET_TEMPERATURE,
    SET_POINT_TEMPERATURE,
    SETPOINT,
    ACTUAL_TEMPERATURE,
    ACTUAL_HUMIDITY,
    TEMPERATURE,
    HUMIDITY,
    CONTROL_MODE,
    SET_POINT_MODE,
    BOOST_STATE,
    COLOR,
    RGBW,
    WHITE,
    LOWBAT,
    POWER,
    CURRENT,
    VOLTAGE,
    FREQUENCY,
    ENERGY_COUNTER,
    BRIGHTNESS,
    WIND_SPEED,
    WIND_DIRECTION,
    SUNSHINEDURATION,
    RAINING,
    MOTION,
    SENSOR,
    SMOKE_DETECTOR_ALARM_STATUS,
    SMOKE_DETECTOR_TEST_RESULT,
    ERROR_SMOKE_CHAMBER,
    ERROR_ALARM_TEST
}
