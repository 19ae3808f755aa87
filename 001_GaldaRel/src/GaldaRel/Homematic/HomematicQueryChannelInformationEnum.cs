/*
 * Names the kinds of channel information that can be queried.
 */
namespace GaldaRel.Homematic;

public enum HomematicQueryChannelInformationEnum
{
    DoorShutterInformation = 0,
    WindowShutterInformation = 1,
    TemperatureInformation = 2,
    /// <summary>
    /// From here on values are implicit and count up by one, so this member is 3 and
    /// SmokeAlarmInformation is 18. Inserting a member in the middle renumbers every member after
    /// it.
    /// </summary>
    HumidityInformation,
    HeaterStateInformation,
    LightStateInformation,
    SocketStateInformation,
    PowerInformation,
    RainingStateInformation,
    WindInformation,
    SunshineInformation,
    BrightnessInformation,
    LowbatInformation,
    MissingTrade,
    LouvreStateInformation,
    MotionInformation,
    AlarmTestErrorInformation,
    SmokeChamberErrorInformation,
    SmokeAlarmInformation
}
