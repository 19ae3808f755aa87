/*
 * Defines the integer-backed enums that classify speech responses, thermostat settings,
 * information questions, device actions and value calculations. Every member has an explicit
 * value, so stored or sent numbers do not change when members are reordered. Most of these enums
 * put a none, unknown or invalid member at zero, and an unset field of the enum type holds that
 * member. Enums with similar names are numbered separately, so convert between them by name or
 * with an explicit mapping, never by casting the number.
 */
namespace GaldaRel.Enums;

public enum OnYesActionEnum
{
    None = 0,
    TellWhich = 1,
    Operate = 2,
}

public enum OnYesOnOffActionEnum
{
    None = 0,
    TurnOn = 1,
    TurnOff = 2,
}

/// <summary>
/// Zero is InvalidIntent, so a response field that was never assigned reads as invalid and not as
/// yes or no.
/// </summary>
public enum ResponseIntentEnum
{
    InvalidIntent = 0,
    AmazonYesIntent = 1,
    AmazonNoIntent = 2,
}

public enum ThermostateDeviceTypeEnum
{
    NoThermostate = 0,
    RoomThermostate = 1,
    NormalThermostate = 2,
}

public enum RoomThermostateUsageEnum
{
    Ignore = 0,
    GetTemperatureAndHumidityOnly = 1,
    Use = 2,
}

/// <summary>
/// There is no none member here: Auto is zero, so an unassigned control mode reads as Auto.
/// </summary>
public enum ThermostateControlModeEnum
{
    Auto = 0,
    Manual = 1,
    Party = 2,
    Boost = 3
}

public enum CustomInformationIntentQuestionEnum
{
    Unknown = 0,
    IsTurnedOff = 1,
    IsTurnedOn = 2,
    GetValue = 3,
}

public enum CustomInformationIntentScopeEnum
{
    Unknown = 0,
    Heater = 1,
    Lights = 2,
    OutdoorTemperature = 3,
    RoomTemperature = 4,
    Sockets = 5,
    Louvres = 6,
    Windows = 7,
    Doors = 8,
    AllWeatherData = 9,
    BatteryState = 10,
    FireSensor = 11,
    Custom = 12
}

public enum CustomSlotValueTypeEnum
{
    None = 0,
    Systemvariable = 1,
}

public enum RoomClimateInformationTypeEnum
{
    HeaterSettings = 0,
    Temperature = 1,
    Humidity = 2,
    TemperatureAndHumidity = 3
}

/// <summary>
/// Zero is named NULL, but it is an ordinary enum member and not a null reference.
/// </summary>
public enum DeviceMasterValueNameEnum
{
    NULL = 0,
    TEMPERATURE_COMFORT = 1,
    TEMPERATURE_LOWERING = 2
}

public enum DeviceActionResultEnum
{
    None = 0,
    UnsupportedTarget = 1,
    UnsupportedTargetSetting = 2,
    UnsupportedOperation = 3,
    ValueOutOfRange = 4,
    BridgeOfflineError = 5,
    DriverInternalError = 6,
    TurnOnConfirmation = 7
}

/// <summary>
/// These numbers differ from HomematicDeviceActionRequestEnum. For example, turnOn is 1 here but
/// TurnOnRequest is 0 there, and toggle is 17 here but ToggleRequest is 19 there, so a numeric cast
/// between the two enums gives the wrong action.
/// </summary>
public enum HomematicDeviceActionEnum
{
    none = 0,
    turnOn = 1,
    turnOff = 2,
    setTargetTemperature = 3,
    incrementTargetTemperature = 4,
    decrementTargetTemperature = 5,
    setPercentage = 6,
    setRangeValue = 7,
    setColor = 8,
    setColorTemperature = 9,
    incrementPercentage = 10,
    incrementRangeValue = 11,
    decrementPercentage = 12,
    decrementRangeValue = 13,
    queryState = 14,
    changeChannel = 15,
    setMode = 16,
    toggle = 17,
}

/// <summary>
/// There is no none member, so zero is TurnOnRequest and an unset field of this type reads as a
/// turn-on request. TurnOffToggleRequest (20) and TurnOnToggleRequest (21) are separate values from
/// the plain ToggleRequest (19).
/// </summary>
public enum HomematicDeviceActionRequestEnum
{
    TurnOnRequest = 0,
    TurnOffRequest = 1,
    SetTargetTemperatureRequest = 2,
    IncrementTargetTemperatureRequest = 3,
    DecrementTargetTemperatureRequest = 4,
    SetPercentageRequest = 5,
    IncrementPercentageRequest = 6,
    DecrementPercentageRequest = 7,
    ProActivelyReport = 8,
    QueryStateRequest = 9,
    ChangeChannelRequest = 10,

    SetColorTemperatureRequest = 11,
    SetColorRequest = 12,
    IncreaseColorTemperatureRequest = 13,
    DecreaseColorTemperatureRequest = 14,

    SetRangeValueRequest = 15,
    DecrementRangeValueRequest = 16,
    IncrementRangeValueRequest = 17,

    SetModeRequest = 18,

    ToggleRequest = 19,
    TurnOffToggleRequest = 20,
    TurnOnToggleRequest = 21,

    SetThermostatModeRequest = 22,
}

public enum HomematicDeviceActionValueType
{
    Brightness = 0,
}

/// <summary>
/// Serializers that honor EnumMember, such as data-contract serialization, write and read the Value
/// string, for example SET_TEMPERATURE, instead of the C# member name. Renaming a member keeps its
/// wire text, but editing the Value string changes it.
/// </summary>
public enum HomematicEventToReport
{
    [System.Runtime.Serialization.EnumMember(Value="INVALID")]
    Invalid = 0,

    [System.Runtime.Serialization.EnumMember(Value = "SET_TEMPERATURE")]
    SetTemperature = 1,

    [System.Runtime.Serialization.EnumMember(Value = "LEVEL_REAL")]
    LevelReal = 2,

    [System.Runtime.Serialization.EnumMember(Value = "LEVEL")]
    Level = 3,

    [System.Runtime.Serialization.EnumMember(Value = "STATE")]
    State = 4,
}

public enum NewValueCalculationModeEnum
{
    Nothing = 0,
    IncreaseOrDecreaseByValue = 1,
    IncreaseOrDecreaseByPercent = 2
}

public enum NewValueCalculationOperationEnum
{
    Nothing = 0,
    Add = 1,
    Subtract = 2
}

public enum NewValueAutoCorrectionModeEnum
{
    None = 0,
    ToMin = 1,
    ToMax = 2,
    ToNearest = 3
}

public enum OperateOnDeviceActionEnum
{
    None = 0,
    SetHomematicDatapointValues = 1,
    ExecuteHomematicProgram = 2,
    SetHomematicSystemVariable = 3,
    SetHueDatapointValues = 4
}

public enum HomematicTradeEnum
{
    Unknown = 0,
    Light = 1,
    Heater = 2,
    Socket = 3,
    Window = 4,
    Door = 5,
    Louvre = 6
}

/// <summary>
/// Values run from 0 to 43 with no gaps; the blank lines only group members for reading. setMode
/// and toggle come after the query members. Numbers here do not match HomematicDeviceActionEnum:
/// setPercentage is 5 here and 6 there.
/// </summary>
public enum OperationDatapointNameEnum
{
    none = 0,

    turnOn = 1,
    turnOff = 2,
    pressShort = 3,
    pressLong = 4,
    setPercentage = 5,
    setRange = 6,
    incrementRange = 7,
    decrementRange = 8,
    setColorTemperature = 9,
    setColor = 10,
    incrementPercentage = 11,
    decrementPercentage = 12,

    getTemperature = 13,
    getHumidity = 14,

    setTargetTemperature = 15,
    incrementTargetTemperature = 16,
    decrementTargetTemperature = 17,
    boost = 18,
    modeAuto = 19,
    modeManual = 20,
    controlMode = 21,
    queryValues = 22,
    queryWeather = 23,

    queryOnOffState = 24,
    queryEnergyCounter = 25,
    queryPower = 26,
    queryCurrent = 27,
    queryVoltage = 28,
    queryFrequency = 29,

    queryTemperature = 30,
    queryHumidity = 31,
    queryRainingState = 32,
    queryWindSpeed = 33,
    queryWindDirection = 34,
    querySunshineDuration = 35,
    queryBrightness = 36,
    queryLowbat = 37,
    queryMotion = 38,
    queryAlarmTestError = 39,
    querySmokeChamberError = 40,
    querySmokeState = 41,
    setMode = 42,
    toggle = 43,
}
