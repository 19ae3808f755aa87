using System.Runtime.Serialization;

namespace GaldaRel.Homematic;

/// <summary>
/// This enum is used to identify why a device has not been added to the alexa smart home devices container.
/// Some reasons are expected (for example the alexa smart home device type is not supported), but some
/// are notable (for example a device channel cannot operate or is ignored by configured channel name or id).
/// </summary>
public enum IgnoredDeviceChannelReason
{
        /// <summary>
        /// The EnumMember values are German display texts written by serializers that honor
        /// EnumMember; editing a Value changes that output, renaming a member does not.
        /// </summary>
        [EnumMember(Value = "Unbekannt")]
        Unknown = 0,

        [EnumMember(Value = "Kanal ist nicht konfiguriert (Kanalname :)")]
        ChannelNotConfigured = 1,

        [EnumMember(Value = "Über Regel gefiltert")]
        IgnoredByConfiguredPattern = 2,

        [EnumMember(Value = "Über Gerätenamen oder Id gefiltert")]
        IgnoredByConfiguredChannelNameOrId = 3,

        [EnumMember(Value = "Gerätetyp nicht unterstützt")]
        DeviceTypeNotSupported = 4,

        [EnumMember(Value = "Kanal kann nicht gesteuert werden")]
        DeviceCannotOperate = 5
}
