/*
 * Defines the datapoint kinds a device channel can expose. Each member is paired with the exact
 * text key it takes in serialized data through an EnumMember attribute. Serializers that honour
 * EnumMember, such as the DataContract serializers, read and write those strings rather than the
 * member names. The string is therefore the contract, and the member name is only for code. No
 * member has an explicit number, so each takes its position in the list as its integer value,
 * starting at zero.
 */
using System.Runtime.Serialization;

namespace GaldaRel.Homematic.Enums;

/// <summary>
/// Inserting or removing a member shifts the integer value of every member after it. That matters
/// only where the integer, not the string, is stored or compared, so new members are safest added
/// at the end.
/// </summary>
public enum DeviceChannelDatapointType
{
    /// <summary>
    /// Unknown is member zero, so default(DeviceChannelDatapointType) and any unset field of this
    /// type hold it. It maps to an empty string rather than to a named key.
    /// </summary>
    [EnumMember(Value = "")]
    Unknown,
    /// <summary>
    /// Invalid (value 1) is a separate member from Unknown and serializes to its own key, so the
    /// two are not interchangeable when matching incoming text.
    /// </summary>
    [EnumMember(Value = "INVALID")]
    Invalid,
    [EnumMember(Value = "MOTION")]
    Motion,
    [EnumMember(Value = "EVENTCTR")]
    EventController,
    [EnumMember(Value = "LOWBAT")]
    LowBattery,
    [EnumMember(Value = "UNREACH")]
    Unreachable,
    [EnumMember(Value = "STICKY_UNREACH")]
    StickyUnreachable,
    [EnumMember(Value = "PRESS_SHORT")]
    PressShort,
    [EnumMember(Value = "PRESS_LONG")]
    PressLong,
    [EnumMember(Value = "CMD_EXEC")]
    ExecuteCommand,
    [EnumMember(Value = "WORKING")]
    Working,
    [EnumMember(Value = "CMD_KILL")]
    KillCommand,
    [EnumMember(Value = "TIMER_SET")]
    TimerSet,
    [EnumMember(Value = "TIMER_STOP")]
    TimerStop,
    [EnumMember(Value = "TIMER_EVENT")]
    TimerEvent,
    [EnumMember(Value = "TIMER_GET")]
    TimerGet,
    [EnumMember(Value = "CMD_RET")]
    CommandReturn,
    [EnumMember(Value = "CONFIG_PENDING")]
    ConfigurationPending,
    [EnumMember(Value = "DUTYCYCLE")]
    DutyCycle,
    [EnumMember(Value = "RSSI_DEVICE")]
    RssiDevice,
    [EnumMember(Value = "RSSI_PEER")]
    RssiPeer,
    [EnumMember(Value = "DEVICE_IN_BOOTLOADER")]
    DeviceInBootLoader,
    [EnumMember(Value = "UPDATE_PENDING")]
    UpdatePending,
    [EnumMember(Value = "LEVEL")]
    Level,
    [EnumMember(Value = "LEVEL_SLATS")]
    LevelSlats,
    /// <summary>
    /// The member name does not follow the key here: LevelSlats2 reads and writes as LEVEL_2, so a
    /// lookup by key text must use the string in the attribute.
    /// </summary>
    [EnumMember(Value = "LEVEL_2")]
    LevelSlats2,
    [EnumMember(Value = "OLD_LEVEL")]
    OldLevel,
    [EnumMember(Value = "WHITE")]
    WhiteColorTemperature,
    [EnumMember(Value = "LEVEL_REAL")]
    RealLevel,
    [EnumMember(Value = "RAMP_TIME")]
    RampTime,
    [EnumMember(Value = "RAMP_STOP")]
    RampStop,
    [EnumMember(Value = "ERROR_REDUCED")]
    ErrorReduced,
    [EnumMember(Value = "ERROR_OVERLOAD")]
    ErrorOverload,
    [EnumMember(Value = "ERROR_OVERHEAT")]
    ErrorOverheat,
    [EnumMember(Value = "STATE")]
    State,
    [EnumMember(Value = "ERROR")]
    Error,
    [EnumMember(Value = "TEMPERATURE")]
    Temperature,
    [EnumMember(Value = "HUMIDITY")]
    Humidity,
    [EnumMember(Value = "RAINING")]
    Raining,
    [EnumMember(Value = "RAIN_COUNTER")]
    RainCounter,
    [EnumMember(Value = "WIND_SPEED")]
    WindSpeed,
    [EnumMember(Value = "WIND_DIRECTION")]
    WindDirection,
    [EnumMember(Value = "WIND_DIRECTION_RANGE")]
    WindDirectionRange,
    [EnumMember(Value = "SUNSHINEDURATION")]
    SunshineDuration,
    /// <summary>
    /// RainToday and RainYesterday differ from the other members. Their keys are not bare uppercase
    /// names but carry a NAME= prefix and ${...} text. The attribute holds that text verbatim, so a
    /// serialized value must match it character for character.
    /// </summary>
    [EnumMember(Value = "NAME=${sysVarRainToday}")]
    RainToday,
    [EnumMember(Value = "NAME=${sysVarRainYesterday}")]
    RainYesterday,
    [EnumMember(Value = "LUX")]
    Lux,
    [EnumMember(Value = "AIR_PRESSURE")]
    AirPressure,
    [EnumMember(Value = "GAS_ENERGY_COUNTER")]
    GasEnergyCounter,
    [EnumMember(Value = "BRIGHTNESS")]
    Brightness,
    [EnumMember(Value = "COLOR")]
    Color,
    [EnumMember(Value = "GAS_POWER")]
    GasPower,
    [EnumMember(Value = "ENERGY_COUNTER")]
    EnergyCounter,
    [EnumMember(Value = "POWER")]
    Power,
    [EnumMember(Value = "CONTROL_MODE")]
    ControlMode,
    [EnumMember(Value = "FAULT_REPORTING")]
    FaultReporting,
    [EnumMember(Value = "BATTERY_STATE")]
    BatteryState,
    [EnumMember(Value = "VALVE_STATE")]
    ValveState,
    [EnumMember(Value = "BOOST_STATE")]
    BoostState,
    [EnumMember(Value = "ACTUAL_TEMPERATURE")]
    ActualTemperature,
    /// <summary>
    /// SetTemperature, SetPointTemperature and Setpoint map to three different keys
    /// (SET_TEMPERATURE, SET_POINT_TEMPERATURE, SETPOINT), so a value written with one is not read
    /// back as another.
    /// </summary>
    [EnumMember(Value = "SET_TEMPERATURE")]
    SetTemperature,
    [EnumMember(Value = "SET_POINT_TEMPERATURE")]
    SetPointTemperature,
    [EnumMember(Value = "SET_POINT_MODE")]
    SetPointMode,
    [EnumMember(Value = "SETPOINT")]
    Setpoint,
    [EnumMember(Value = "AUTO_MODE")]
    AutoMode,
    [EnumMember(Value = "MANU_MODE")]
    ManuMode,
    [EnumMember(Value = "BOOST_MODE")]
    BoostMode,
    [EnumMember(Value = "COMFORT_MODE")]
    ComfortMode,
    [EnumMember(Value = "LOWERING_MODE")]
    LoweringMode,
    [EnumMember(Value = "PARTY_MODE_SUBMIT")]
    PartyModeSubmit,
    [EnumMember(Value = "PARTY_TEMPERATURE")]
    PartyTemperature,
    [EnumMember(Value = "PARTY_START_TIME")]
    PartyStartTime,
    [EnumMember(Value = "PARTY_START_DAY")]
    PartyStartDay,
    [EnumMember(Value = "PARTY_START_MONTH")]
    PartyStartMonth,
    [EnumMember(Value = "PARTY_START_YEAR")]
    PartyStartYear,
    [EnumMember(Value = "PARTY_STOP_TIME")]
    PartyStopTime,
    [EnumMember(Value = "PARTY_STOP_DAY")]
    PartyStopDay,
    [EnumMember(Value = "PARTY_STOP_MONTH")]
    PartyStopMonth,
    [EnumMember(Value = "PARTY_STOP_YEAR")]
    PartyStopYear,
    [EnumMember(Value = "AES_KEY")]
    AesKey,
    [EnumMember(Value = "ACTUAL_HUMIDITY")]
    ActualHumidity,
    [EnumMember(Value = "INSTALL_MODE")]
    InstallMode,
    [EnumMember(Value = "SEND_CMD")]
    SendCommand,
    [EnumMember(Value = "SENSOR")]
    Sensor,
    /// <summary>
    /// Rcvs and Rcvl keep the key text as their member names, mapping to RCVS and RCVL
    /// respectively.
    /// </summary>
    [EnumMember(Value = "RCVS")]
    Rcvs,
    [EnumMember(Value = "RCVL")]
    Rcvl,
    [EnumMember(Value = "SUBMIT")]
    Submit,
    [EnumMember(Value = "ERROR_ALARM_TEST")]
    ErrorAlarmTest,
    [EnumMember(Value = "SMOKE_DETECTOR_TEST_RESULT")]
    SmokeDetectorTestResult,
    [EnumMember(Value = "ERROR_SMOKE_CHAMBER")]
    ErrorSmokeChamber,
    [EnumMember(Value = "SMOKE_DETECTOR_ALARM_STATUS")]
    SmokeDetectorAlarmStatus,
    [EnumMember(Value = "TOGGLE")]
    Toggle,
    [EnumMember(Value = "PROG_TIMER")]
    ProgTimer,
    [EnumMember(Value = "CURRENT")]
    Current,
    [EnumMember(Value = "VOLTAGE")]
    Voltage,
    [EnumMember(Value = "FREQUENCY")]
    Frequency,
    [EnumMember(Value = "DECISION_VALUE")]
    DecisionValue,
    [EnumMember(Value = "PRESS")]
    Press,
    [EnumMember(Value = "COUNTER")]
    Counter,
    [EnumMember(Value = "SUM")]
    Sum,
    [EnumMember(Value = "LAST_VALUE")]
    LastValue,
    [EnumMember(Value = "METER")]
    Meter,
    /// <summary>
    /// The timed statistics members encode their window in the name: Sum1Hour is SUM_1H and
    /// Sum24Hour is SUM_24H. The later 1H, 24H and 168H switch and time members follow the same
    /// pattern.
    /// </summary>
    [EnumMember(Value = "SUM_1H")]
    Sum1Hour,
    [EnumMember(Value = "SUM_24H")]
    Sum24Hour,
    [EnumMember(Value = "SWITCH_1H")]
    Switch1Hour,
    [EnumMember(Value = "TIME_ON_1H")]
    TimeOn1Hour,
    [EnumMember(Value = "TIME_OFF_1H")]
    TimeOff1Hour,
    [EnumMember(Value = "TIME_ON")]
    TimeOn,
    [EnumMember(Value = "TIME_OFF")]
    TimeOff,
    [EnumMember(Value = "TIME_ON_SUM")]
    TimeOnSum,
    [EnumMember(Value = "SWITCH_SUM")]
    SwitchSum,
    [EnumMember(Value = "TIME_ON_EVENT")]
    TimeOnEvent,
    [EnumMember(Value = "TIME_OFF_EVENT")]
    TimeOffEvent,
    [EnumMember(Value = "TIME_STATE")]
    TimeState,
    [EnumMember(Value = "TIME_ON_24H")]
    TimeOn24Hour,
    [EnumMember(Value = "TIME_OFF_24H")]
    TimeOff24Hour,
    [EnumMember(Value = "SWITCH_24H")]
    Switch24Hour,
    [EnumMember(Value = "PERCENT_ON_24H")]
    PercentOn24Hour,
    [EnumMember(Value = "TIME_ON_168H")]
    TimeOn168Hour,
    [EnumMember(Value = "TIME_OFF_168H")]
    TimeOff168Hour,
    [EnumMember(Value = "SWITCH_168H")]
    Switch168Hour,
    [EnumMember(Value = "PERCENT_ON_168H")]
    PercentOn168Hour,
    /// <summary>
    /// The HHH members (TimeOnHour, TimeOffHour, SwitchHour, PercentOnHour) drop the HHH from their
    /// names, so TimeOnHour is a different key from TimeOn1Hour (TIME_ON_1H).
    /// </summary>
    [EnumMember(Value = "TIME_ON_HHH")]
    TimeOnHour,
    [EnumMember(Value = "TIME_OFF_HHH")]
    TimeOffHour,
    [EnumMember(Value = "SWITCH_HHH")]
    SwitchHour,
    [EnumMember(Value = "PERCENT_ON_HHH")]
    PercentOnHour,
    [EnumMember(Value = "VALUE")]
    Value,
    [EnumMember(Value = "LOWBAT_REPORTING")]
    LowBatReporting,
    [EnumMember(Value = "COMMUNICATION_REPORTING")]
    CommunicationReporting,
    [EnumMember(Value = "WINDOW_OPEN_REPORTING")]
    WindowOpenReporting,
    /// <summary>
    /// RgbwColor is the last member, so appending after it leaves every existing integer value
    /// unchanged.
    /// </summary>
    [EnumMember(Value = "RGBW")]
    RgbwColor,
}
