/*
 * Gives each channel type a fixed, explicit integer code; the codes have gaps, so list order
 * carries no meaning.
 */
namespace GaldaRel.Homematic.Enums;

public enum DeviceChannelTypeEnum
{
    TypeInvalid = -1,
    ClimateControl = 17,
    WeatherTransmit = 22,
    Switch = 26,
    Dimmer = 27,
    DigitalInput = 28,
    VirtualKey = 29,
    Key = 32,
    Blind = 36,
    OpenClose = 37,
    RotaryHandleSensor = 38,
    HueChannel = 999,
}
