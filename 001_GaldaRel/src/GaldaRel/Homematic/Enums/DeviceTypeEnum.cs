/*
 * Lists the device types the program tells apart. Each enum member ties a device type string to a
 * display text and to one category attribute, such as Switch, Dimmer, Thermostat or Ignore,
 * sometimes with named options set on it. The EnumMember value is the text that data contract
 * serialization reads and writes for a member, so an incoming type string maps to a member by that
 * value and not by the identifier. Members are grouped by category in the source, but the grouping
 * has no effect on their numbers. The numbers count up from zero in declaration order.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using GaldaRel.Homematic.Entities.Attributes;


namespace GaldaRel.Homematic.Enums
{
    /// <summary>
    /// No member is given an explicit number, so each value is its position: Invalid is 0,
    /// Hue_Extended_Color_Light is 1, Hue_Color_Temperature_Light is 2, and so on. Inserting a
    /// member anywhere but the end shifts the value of every member after it, so a stored integer
    /// would then read back as a different device type. Appending keeps existing values stable.
    /// </summary>
    public enum DeviceTypeEnum
    {
        /// <summary>
        /// Invalid is declared first and so has value 0, which makes it what
        /// default(DeviceTypeEnum) and any unassigned field of this type hold. It carries Ignore
        /// like the unsupported types at the end, and its serialized text is INVALID.
        /// </summary>
        [EnumMember(Value = "INVALID"), Description("Ungültiger Gerätetyp"), Ignore()]
        Invalid,

        /// <summary>
        /// The two Hue entries use plain-language type strings containing spaces rather than a
        /// model code. The EnumMember value holds that text with its spaces, while the identifier
        /// replaces them with underscores.
        /// </summary>
        [EnumMember(Value = "Extended color light"), Description("Hue Extended Color Light"), HueColorDimmer()]
        Hue_Extended_Color_Light,
        /// <summary>
        /// Both Hue entries carry HueColorDimmer with no options, so nothing on the attribute
        /// separates the two kinds of light; only the member itself does.
        /// </summary>
        [EnumMember(Value = "Color temperature light"), Description("Hue ColorTemperature Light"), HueColorDimmer()]
        Hue_Color_Temperature_Light,

        /// <summary>
        /// Wall thermostats use ExtendedThermostat, a category separate from the Thermostat
        /// attribute on the radiator entries further down. This first one sets no option, so it
        /// keeps the attribute defaults for HasSetpointOnly and IsHomematicIp.
        /// </summary>
        [EnumMember(Value = "HM-TC-IT-WM-W-EU"), Description("Funk-Wandthermostat"), ExtendedThermostat()]
        HM_TC_IT_WM_W_EU,
        /// <summary>
        /// HM-CC-TC is the only ExtendedThermostat entry that sets HasSetpointOnly, and it leaves
        /// IsHomematicIp at its default.
        /// </summary>
        [EnumMember(Value = "HM-CC-TC"), Description("Funk-Wandthermostat"), ExtendedThermostat(HasSetpointOnly = true)]
        HM_CC_TC,
        /// <summary>
        /// From here through HMIP_STHD every wall thermostat sets IsHomematicIp = true. This is the
        /// same option name that the Thermostat and SecurityOpenClose attributes use for their HMIP
        /// and HmIP entries.
        /// </summary>
        [EnumMember(Value = "HMIP-WTH"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_WTH,
        [EnumMember(Value = "HMIPW-WTH"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIPW_WTH,
        [EnumMember(Value = "HMIPW-WTH-B"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIPW_WTH_B,
        [EnumMember(Value = "HMIP-WTH-2"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_WTH_2,
        [EnumMember(Value = "HMIP-WTH-B-2"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_WTH_B_2,
        [EnumMember(Value = "HMIP-BWTH"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_BWTH,
        [EnumMember(Value = "HMIP-BWTH24"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_BWTH24,
        [EnumMember(Value = "HMIP-STHD"), Description("Funk-Wandthermostat (HMIP)"), ExtendedThermostat(IsHomematicIp = true)]
        HMIP_STHD,

        /// <summary>
        /// The Switch group starts here and runs through HMW_IO_12_Sw7_DR. Every entry uses
        /// Switch() with no options except HMW_IO_12_Sw14_DR.
        /// </summary>
        [EnumMember(Value = "HM-LC-SwX"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_SwX,
        [EnumMember(Value = "HM-LC-Sw4-PCB"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_PCB,
        [EnumMember(Value = "HM-LC-Sw4-SM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_SM,
        [EnumMember(Value = "HM-LC-Sw2PBU-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2PBU_FM,
        [EnumMember(Value = "HM-LC-Sw2-SM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_SM,
        [EnumMember(Value = "HM-LC-Sw1-SM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_SM,
        [EnumMember(Value = "HM-LC-Sw1-Pl"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl,
        /// <summary>
        /// Hyphens in a value become underscores in the identifier, because a C# name cannot
        /// contain '-'. For example, HM-LC-Sw1-Pl-3 becomes HM_LC_Sw1_Pl_3. The identifier is only
        /// the code-side name, and renaming it does not change the serialized value.
        /// </summary>
        [EnumMember(Value = "HM-LC-Sw1-Pl-3"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_3,
        [EnumMember(Value = "HM-LC-Sw1-SM-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_SM_2,
        [EnumMember(Value = "HM-LC-Sw4-SM-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_SM_2,
        [EnumMember(Value = "HM-LC-Sw4-PCB-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_PCB_2,
        [EnumMember(Value = "HM-LC-Sw4-WM-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_WM_2,
        [EnumMember(Value = "HM-LC-Sw1-FM-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_FM_2,
        [EnumMember(Value = "HM-LC-Sw2-FM-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_FM_2,
        [EnumMember(Value = "HM-LC-Sw4-DR-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_DR_2,
        [EnumMember(Value = "HM-LC-Sw2-DR-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_DR_2,
        /// <summary>
        /// The five DN-R variants each get their own member even though their attributes are
        /// identical. A type string that is not listed here has no member to map to, so a further
        /// variant would need its own entry.
        /// </summary>
        [EnumMember(Value = "HM-LC-Sw1-Pl-DN-R1"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_DN_R1,
        [EnumMember(Value = "HM-LC-Sw1-Pl-DN-R2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_DN_R2,
        [EnumMember(Value = "HM-LC-Sw1-Pl-DN-R3"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_DN_R3,
        [EnumMember(Value = "HM-LC-Sw1-Pl-DN-R4"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_DN_R4,
        [EnumMember(Value = "HM-LC-Sw1-Pl-DN-R5"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_DN_R5,
        [EnumMember(Value = "HM-LC-Sw1-DR"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_DR,
        [EnumMember(Value = "HM-LC-Sw1-Pl-CT-R1"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_CT_R1,
        [EnumMember(Value = "HM-LC-Sw1-Pl-CT-R2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_CT_R2,
        [EnumMember(Value = "HM-LC-Sw1-Pl-CT-R3"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_CT_R3,
        [EnumMember(Value = "HM-LC-Sw1-Pl-CT-R4"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_CT_R4,
        [EnumMember(Value = "HM-LC-Sw1-Pl-CT-R5"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_CT_R5,
        [EnumMember(Value = "HM-LC-Sw1-PCB"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_PCB,
        [EnumMember(Value = "HM-LC-Sw1-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_FM,
        [EnumMember(Value = "HM-LC-Sw2-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_FM,
        [EnumMember(Value = "HM-LC-Sw1PBU-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1PBU_FM,
        /// <summary>
        /// Description texts are not unique, and many members share the same one. A description
        /// therefore cannot be turned back into a single member; the EnumMember value is the
        /// distinguishing key.
        /// </summary>
        [EnumMember(Value = "HM-LC-Sw1-Ba-PCB"), Description("Funk-Schaltaktor Bat"), Switch()]
        HM_LC_Sw1_Ba_PCB,
        /// <summary>
        /// The entries described as having power measurement still use plain Switch(). No option on
        /// the attribute records that capability, so the category treats them like any other switch
        /// actuator.
        /// </summary>
        [EnumMember(Value = "HM-ES-PMSw1-Pl"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl,
        [EnumMember(Value = "HM-ES-PMSw1-Pl-DN-R1"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl_DN_R1,
        [EnumMember(Value = "HM-ES-PMSw1-Pl-DN-R2"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl_DN_R2,
        [EnumMember(Value = "HM-ES-PMSw1-Pl-DN-R3"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl_DN_R3,
        [EnumMember(Value = "HM-ES-PMSw1-Pl-DN-R4"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl_DN_R4,
        [EnumMember(Value = "HM-ES-PMSw1-Pl-DN-R5"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_Pl_DN_R5,
        [EnumMember(Value = "HM-ES-PMSw1-DR"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_DR,
        [EnumMember(Value = "HM-ES-PMSw1-SM"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSw1_SM,
        [EnumMember(Value = "HM-ES-PMSwX"), Description("Funk-Schaltaktor mit Leistungsmessung"), Switch()]
        HM_ES_PMSwX,
        [EnumMember(Value = "HM-LC-Sw1-Pl-2"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_Pl_2,
        [EnumMember(Value = "HM-LC-Sw4-DR"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_DR,
        [EnumMember(Value = "HM-LC-Sw4-WM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_WM,
        [EnumMember(Value = "HM-LC-Sw1-PB-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw1_PB_FM,
        [EnumMember(Value = "HM-LC-Sw2-PB-FM"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_PB_FM,
        [EnumMember(Value = "HM-LC-Sw4-Ba-PCB"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw4_Ba_PCB,
        [EnumMember(Value = "HM-LC-Sw2-DR"), Description("Funk-Schaltaktor"), Switch()]
        HM_LC_Sw2_DR,
        /// <summary>
        /// HM-MOD-Re-8 is also filed under Switch, with the same option-free attribute as the other
        /// actuators in this group.
        /// </summary>
        [EnumMember(Value = "HM-MOD-Re-8"), Description("Funk-Schaltaktor-Bat"), Switch()]
        HM_MOD_Re_8,
        [EnumMember(Value = "HMIP-PS"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS,
        /// <summary>
        /// The value HmIP-PS-2 9YM contains a space followed by a suffix, and the identifier
        /// replaces that space with an underscore. The value differs from the next entry's
        /// HmIP-PS-2 only by that suffix, so the two are separate members and an incoming string
        /// matches one of them.
        /// </summary>
        [EnumMember(Value = "HmIP-PS-2 9YM"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS_2_9YM,
        /// <summary>
        /// Identifiers are spelled independently of their values. This member is named HMIP_PS_2
        /// but its value is HmIP-PS-2, so only the value string decides what serialization matches.
        /// </summary>
        [EnumMember(Value = "HmIP-PS-2"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS_2,
        [EnumMember(Value = "HMIP-PS-PE"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS_PE,
        [EnumMember(Value = "HMIP-PS-CH"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS_CH,
        [EnumMember(Value = "HMIP-PS-UK"), Description("Funk-Schalt-Mess-Steckdose (HMIP)"), Switch()]
        HMIP_PS_UK,
        [EnumMember(Value = "HMIP-BSM"), Description("Funk-Schalt-Messaktor (HMIP)"), Switch()]
        HMIP_BSM,
        [EnumMember(Value = "HMIP-BS2"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_BS2,
        [EnumMember(Value = "HMIP-PSM"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_PSM,
        [EnumMember(Value = "HMIP-PSM-PE"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_PSM_PE,
        [EnumMember(Value = "HMIP-PSM-UK"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_PSM_UK,
        [EnumMember(Value = "HMIP-PSM-IT"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_PSM_IT,
        [EnumMember(Value = "HMIP-PSM-CH"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HMIP_PSM_CH,
        /// <summary>
        /// From HmIP_FSM on, the identifiers keep the mixed HmIP casing of their values, unlike the
        /// upper-case HMIP_ identifiers above. Both styles occur in this enum, and neither changes
        /// the serialized text.
        /// </summary>
        [EnumMember(Value = "HmIP-FSM"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_FSM,
        [EnumMember(Value = "HmIP-FSM16"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_FSM16,
        [EnumMember(Value = "HmIP-PCBS-BAT"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_PCBS_BAT,
        [EnumMember(Value = "HmIP-PCBS"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_PCBS,
        [EnumMember(Value = "HmIP-BSL"), Description("Funk-Schaltaktor mit Signalleuchte (HMIP)"), Switch()]
        HmIP_BSL,
        [EnumMember(Value = "HmIP-DRSI1"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_DRSI1,
        [EnumMember(Value = "HmIP-DRSI4"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_DRSI4,
        [EnumMember(Value = "HmIPW-DRS4"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIPW_DRS4,
        [EnumMember(Value = "HmIPW-DRS8"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIPW_DRS8,
        [EnumMember(Value = "HmIP-FSI16"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_FSI16,
        [EnumMember(Value = "HmIP-USBSM"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_USBSM,
        [EnumMember(Value = "HmIP-WGC"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_WGC,
        [EnumMember(Value = "HmIP-WHS2"), Description("Funk-Schaltaktor (HMIP)"), Switch()]
        HmIP_WHS2,
        /// <summary>
        /// The HMW entries share the same Switch attribute as the radio actuators. Among them, only
        /// HMW_IO_12_Sw14_DR sets an option.
        /// </summary>
        [EnumMember(Value = "HMW-LC-Sw2-DR"), Description("Schaltaktor 2fach HSM"), Switch()]
        HMW_LC_Sw2_DR,
        /// <summary>
        /// IsWired = true appears on this entry only. Every other Switch entry, including the
        /// neighbouring HMW ones, keeps the attribute default for it.
        /// </summary>
        [EnumMember(Value = "HMW-IO-12-Sw14-DR"), Description("I/O-Modul 12/14 W"), Switch(IsWired = true)]
        HMW_IO_12_Sw14_DR,
        [EnumMember(Value = "HMW-IO-12-Sw7-DR"), Description("I/O-Modul 12/7 HSM"), Switch()]
        HMW_IO_12_Sw7_DR,

        /// <summary>
        /// The Dimmer group starts here. Dimmer() with no options applies through HM_LC_Dim1T_Pl_2,
        /// after which come the RGBW controller and then the entries that set WithoutOldLevel.
        /// </summary>
        [EnumMember(Value = "HM-DW-WM"), Description("Funk-PWM-Dimmaktor"), Dimmer()]
        HM_DW_WM,
        [EnumMember(Value = "HM-LC-Dim1TPBU-FM"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1TPBU_FM,
        [EnumMember(Value = "HM-LC-Dim1TPBU-FM-2"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1TPBU_FM_2,
        [EnumMember(Value = "HM-LC-Dim1L-Pl"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1L_Pl,
        [EnumMember(Value = "HM-LC-Dim1L-Pl-3"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1L_Pl_3,
        [EnumMember(Value = "HM-LC-Dim1L-CV-2"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1L_CV_2,
        [EnumMember(Value = "HM-LC-Dim1L-Pl-2"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1L_Pl_2,
        [EnumMember(Value = "HM-LC-Dim1L-CV"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1L_CV,
        [EnumMember(Value = "HM-LC-Dim2L-CV"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim2L_CV,
        [EnumMember(Value = "HM-LC-Dim2L-SM"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim2L_SM,
        /// <summary>
        /// HSS-DX sits in this group only because of its Dimmer attribute. The category comes from
        /// the attribute alone, not from the value's prefix or position.
        /// </summary>
        [EnumMember(Value = "HSS-DX"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HSS_DX,
        [EnumMember(Value = "HM-LC-Dim1PWM-CV"), Description("Funk-PWM-Dimmaktor"), Dimmer()]
        HM_LC_Dim1PWM_CV,
        [EnumMember(Value = "HM-LC-Dim1PWM-CV-2"), Description("Funk-PWM-Dimmaktor"), Dimmer()]
        HM_LC_Dim1PWM_CV_2,
        [EnumMember(Value = "HM-LC-Dim1T-Pl"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_Pl,
        [EnumMember(Value = "HM-LC-Dim1T-CV"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_CV,
        [EnumMember(Value = "HM-LC-Dim1T-FM"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_FM,
        [EnumMember(Value = "HM-LC-Dim1T-Pl-3"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_Pl_3,
        [EnumMember(Value = "HM-LC-Dim1T-CV-2"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_CV_2,
        [EnumMember(Value = "HM-LC-Dim1T-FM-2"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_FM_2,
        [EnumMember(Value = "HM-LC-Dim1T-DR"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_DR,
        [EnumMember(Value = "HM-LC-Dim1T-FM-LF"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_FM_LF,
        [EnumMember(Value = "HM-LC-Dim2L-SM-2"), Description("Funk-Anschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim2L_SM_2,
        [EnumMember(Value = "HM-LC-Dim2T-SM"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim2T_SM,
        [EnumMember(Value = "HM-LC-Dim2T-SM-2"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim2T_SM_2,
        [EnumMember(Value = "HM-LC-Dim1T-Pl-2"), Description("Funk-Abschnitt-Dimmaktor"), Dimmer()]
        HM_LC_Dim1T_Pl_2,
        /// <summary>
        /// This is the only ColorDimmer entry and the only member that sets MainChannelIndex, here
        /// to 1. Unlike its neighbours, it does not use the Dimmer attribute at all.
        /// </summary>
        [EnumMember(Value = "HM-LC-RGBW-WM"), Description("Funk-RGBW-Controller"), ColorDimmer(MainChannelIndex = 1)]
        HM_LC_RGBW_WM,
        /// <summary>
        /// From here through HmIP_DRDI3, every entry sets WithoutOldLevel = true, while all earlier
        /// Dimmer entries leave it at its default. A new dimmer therefore has to be given one
        /// setting or the other explicitly.
        /// </summary>
        [EnumMember(Value = "HMW-LC-Dim1L-DR"), Description("Dimmaktor 1fach HSM"), Dimmer(WithoutOldLevel = true)]
        HMW_LC_Dim1L_DR,
        [EnumMember(Value = "HmIP-BDT"), Description("Funk-Dimmaktor"), Dimmer(WithoutOldLevel = true)]
        HmIP_BDT,
        [EnumMember(Value = "HmIP-FDT"), Description("Funk-Dimmaktor"), Dimmer(WithoutOldLevel = true)]
        HmIP_FDT,
        [EnumMember(Value = "HmIP-PDT"), Description("Dimmer-Steckdose"), Dimmer(WithoutOldLevel = true)]
        HmIP_PDT,
        [EnumMember(Value = "HmIP-PDT-UK"), Description("Dimmer-Steckdose"), Dimmer(WithoutOldLevel = true)]
        HmIP_PDT_UK,
        [EnumMember(Value = "HmIPW-DRD3"), Description("Dimmer-Steckdose"), Dimmer(WithoutOldLevel = true)]
        HmIPW_DRD3,
        [EnumMember(Value = "HmIP-DRDI3"), Description("Dimmer-Steckdose"), Dimmer(WithoutOldLevel = true)]
        HmIP_DRDI3,

        /// <summary>
        /// In the Thermostat group, the first two entries use Thermostat() without options and all
        /// later ones set IsHomematicIp = true. Entries described as heating groups use the same
        /// attribute as single radiator thermostats.
        /// </summary>
        [EnumMember(Value = "HM-CC-RT-DN"), Description("Heizkörperthermostat"), Thermostat()]
        HM_CC_RT_DN,
        [EnumMember(Value = "HM-CC-VG-1"), Description("Heizungsgruppe"), Thermostat()]
        HM_CC_VG_1,
        [EnumMember(Value = "HmIP-HEATING"), Description("Heizungsgruppe HMIP"), Thermostat(IsHomematicIp = true)]
        HmIP_HEATING,
        [EnumMember(Value = "HMIP-eTRV"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV,
        [EnumMember(Value = "HMIP-eTRV-B"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_B,
        [EnumMember(Value = "HMIP-eTRV-B-UK"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_B_UK,
        /// <summary>
        /// HmIP-eTRV-B-2 R4M and HmIP-eTRV-B2 R4M on the next entry are different strings, one with
        /// a hyphen before the digit, so each needs its own member. Their identifiers start with
        /// HMIP_ although the values start with HmIP-.
        /// </summary>
        [EnumMember(Value = "HmIP-eTRV-B-2 R4M"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_B_2_R4M,
        [EnumMember(Value = "HmIP-eTRV-B2 R4M"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_B2_R4M,
        [EnumMember(Value = "HMIP-eTRV-B1"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_B1,
        [EnumMember(Value = "HMIP-eTRV-C"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_C,
        [EnumMember(Value = "HMIP-eTRV-E"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_E,
        [EnumMember(Value = "HMIP-eTRV-C-2"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_C_2,
        /// <summary>
        /// HmIP-eTRV-2 I9F and the following HMIP-eTRV-2 differ by the suffix and by the casing of
        /// the prefix, so they are kept as two members with separate identifiers.
        /// </summary>
        [EnumMember(Value = "HmIP-eTRV-2 I9F"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_2_I9F,
        [EnumMember(Value = "HMIP-eTRV-2"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_2,
        [EnumMember(Value = "HMIP-eTRV-2-UK"), Description("Heizkörperthermostat (HMIP)"), Thermostat(IsHomematicIp = true)]
        HMIP_eTRV_2_UK,

        /// <summary>
        /// The WindowBlind group covers HM, HMW and HmIP models, all with WindowBlind() and no
        /// options. Unlike the thermostat and contact groups, no IsHomematicIp flag sets the HmIP
        /// entries apart.
        /// </summary>
        [EnumMember(Value = "HM-LC-Bl1-SM"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1_SM,
        [EnumMember(Value = "HM-LC-Bl1-FM"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1_FM,
        [EnumMember(Value = "HM-LC-Bl1-PB-FM"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1_PB_FM,
        [EnumMember(Value = "HM-LC-BlX"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_BlX,
        [EnumMember(Value = "HM-LC-Bl1-SM-2"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1_SM_2,
        [EnumMember(Value = "HM-LC-Bl1-FM-2"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1_FM_2,
        [EnumMember(Value = "HM-LC-Bl1PBU-FM"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Bl1PBU_FM,
        [EnumMember(Value = "HM-LC-Ja1PBU-FM"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HM_LC_Ja1PBU_FM,
        [EnumMember(Value = "HMW-LC-Bl1-DR"), Description("Jalousieaktor 1fach HSM"), WindowBlind()]
        HMW_LC_Bl1_DR,
        [EnumMember(Value = "HMW-LC-Bl1-DR-2"), Description("Jalousieaktor 1fach HSM"), WindowBlind()]
        HMW_LC_Bl1_DR_2,

        /// <summary>
        /// A blank line separates these HmIP blind entries from the older ones. The attribute is
        /// identical, so the split is visual only.
        /// </summary>
        [EnumMember(Value = "HmIP-FROLL"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_FROLL,
        [EnumMember(Value = "HmIP-BROLL"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_BROLL,
        [EnumMember(Value = "HmIP-BROLL-2"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_BROLL_2,
        [EnumMember(Value = "HmIP-BBL"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_BBL,
        [EnumMember(Value = "HmIP-DRBL4"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_DRBL4,
        [EnumMember(Value = "HmIPW-DRBL4"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIPW_DRBL4,
        [EnumMember(Value = "HmIP-FBL"), Description("Funk-Jalousieaktor"), WindowBlind()]
        HmIP_FBL,

        /// <summary>
        /// The VIR- entries use three further dimmer attributes: ProbeDimmer for most of them,
        /// RgbwDimmer only for VIR-LG-RGBW-DIM, and WhiteDimmer only for VIR-LG-WHITE-DIM.
        /// </summary>
        [EnumMember(Value = "VIR-LG-DIM"), Description("Innr Zigbee Dimmer"), ProbeDimmer()]
        VIR_LG_DIM,
        [EnumMember(Value = "VIR-LG-GROUP"), Description("Osram Group Controller"), ProbeDimmer()]
        VIR_LG_GROUP,
        [EnumMember(Value = "VIR-OL-GTW"), Description("Osram Gateway"), ProbeDimmer()]
        VIR_OL_GTW,
        [EnumMember(Value = "VIR-LG-RGBW-DIM"), Description("RGBW Dimmer"), RgbwDimmer()]
        VIR_LG_RGBW_DIM,
        /// <summary>
        /// VIR-LG-RGB-DIM uses ProbeDimmer, not RgbwDimmer, despite its description. Moving it to
        /// another category means changing this attribute, not the description.
        /// </summary>
        [EnumMember(Value = "VIR-LG-RGB-DIM"), Description("Osram RGB Controller"), ProbeDimmer()]
        VIR_LG_RGB_DIM,
        [EnumMember(Value = "VIR-LG-WHITE-DIM"), Description("Osram White Controller"), WhiteDimmer()]
        VIR_LG_WHITE_DIM,

        /// <summary>
        /// The RemoteControl group starts here. Every entry in it uses RemoteControl() with no
        /// options.
        /// </summary>
        [EnumMember(Value = "HM-RC-19"), Description("Funk-Fernbedienung 19 Tasten"), RemoteControl()]
        HM_RC_19,
        [EnumMember(Value = "HM-RC-19-B"), Description("Funk-Fernbedienung 19 Tasten"), RemoteControl()]
        HM_RC_19_B,
        [EnumMember(Value = "HM-RC-19-SW"), Description("Funk-Fernbedienung 19 Tasten"), RemoteControl()]
        HM_RC_19_SW,
        [EnumMember(Value = "HM-RC-8"), Description("Funk-Handsender 8 Tasten"), RemoteControl()]
        HM_RC_8,
        [EnumMember(Value = "HM-RC-12"), Description("Funk-Handsender 12 Tasten"), RemoteControl()]
        HM_RC_12,
        [EnumMember(Value = "HM-RC-12-B"), Description("Funk-Handsender 12 Tasten"), RemoteControl()]
        HM_RC_12_B,
        [EnumMember(Value = "HM-RC-12-SW"), Description("Funk-Handsender 12 Tasten"), RemoteControl()]
        HM_RC_12_SW,
        [EnumMember(Value = "HM-RC-Sec3"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_Sec3,
        [EnumMember(Value = "HM-RC-Sec3-B"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_Sec3_B,
        [EnumMember(Value = "HM-RC-Key3"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_Key3,
        [EnumMember(Value = "HM-RC-Key3-B"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_Key3_B,
        [EnumMember(Value = "HM-RC-P1"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_P1,
        [EnumMember(Value = "HM-RC-4"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_4,
        [EnumMember(Value = "HM-RC-4-B"), Description("Funk-Handsender"), RemoteControl()]
        HM_RC_4_B,
        /// <summary>
        /// Version labels such as V2 or V3 appear only in the description text. No attribute option
        /// records them, so these remotes are classified exactly like the older ones.
        /// </summary>
        [EnumMember(Value = "HM-RC-4-2"), Description("Funk-Handsender V2"), RemoteControl()]
        HM_RC_4_2,
        [EnumMember(Value = "HM-RC-4-3"), Description("Funk-Handsender V2"), RemoteControl()]
        HM_RC_4_3,
        [EnumMember(Value = "HM-RC-4-3-D"), Description("Funk-Handsender V3"), RemoteControl()]
        HM_RC_4_3_D,
        [EnumMember(Value = "HM-RC-Key4-2"), Description("Funk-Handsender Key V2"), RemoteControl()]
        HM_RC_Key4_2,
        [EnumMember(Value = "HM-RC-Key4-3"), Description("Funk-Handsender Key V2"), RemoteControl()]
        HM_RC_Key4_3,
        [EnumMember(Value = "HM-RC-Sec4-2"), Description("Funk-Handsender Sec V2"), RemoteControl()]
        HM_RC_Sec4_2,
        [EnumMember(Value = "HM-RC-Sec4-3"), Description("Funk-Handsender Sec V2"), RemoteControl()]
        HM_RC_Sec4_3,
        [EnumMember(Value = "HM-RC-2-PBU-FM"), Description("Funk-Sender 2-fach"), RemoteControl()]
        HM_RC_2_PBU_FM,

        /// <summary>
        /// The two virtual remotes share the RemoteControl attribute with the physical ones, so
        /// they end up in the same category.
        /// </summary>
        [EnumMember(Value = "HM-RCV-50"), Description("Virtuelle Funk-Fernbedienung"), RemoteControl()]
        HM_RCV_50,
        [EnumMember(Value = "HMIP-RCV-50"), Description("Virtuelle Funk-Fernbedienung"), RemoteControl()]
        HMIP_RCV_50,

        /// <summary>
        /// SwitchControl is a category separate from Switch. Every entry in this group uses
        /// SwitchControl() without options.
        /// </summary>
        [EnumMember(Value = "HM-PB-2-WM55"), Description("Funk-Wandtaster 2-fach"), SwitchControl()]
        HM_PB_2_WM55,
        [EnumMember(Value = "HM-PB-2-WM55-2"), Description("Funk-Wandtaster 2-fach"), SwitchControl()]
        HM_PB_2_WM55_2,
        /// <summary>
        /// The value ZEL STG RM WT 2 uses spaces instead of hyphens, and the identifier turns each
        /// space into an underscore.
        /// </summary>
        [EnumMember(Value = "ZEL STG RM WT 2"), Description("Funk-Wandtaster 2-fach"), SwitchControl()]
        ZEL_STG_RM_WT_2,
        [EnumMember(Value = "HM-PB-2-FM"), Description("Funk-Wandtaster 2-fach"), SwitchControl()]
        HM_PB_2_FM,
        [EnumMember(Value = "HM-PB-4Dis-WM-2"), Description("Display-Wandtaster"), SwitchControl()]
        HM_PB_4Dis_WM_2,
        [EnumMember(Value = "HM-PB-6-WM55"), Description("Funk-Wandtaster 6-fach"), SwitchControl()]
        HM_PB_6_WM55,
        [EnumMember(Value = "HM-PB-4-WM"), Description("Funk-Wandtaster 4-fach"), SwitchControl()]
        HM_PB_4_WM,
        [EnumMember(Value = "HM-PB-2-WM"), Description("Funk-Wandtaster 2-fach"), SwitchControl()]
        HM_PB_2_WM,

        /// <summary>
        /// The SecurityOpenClose group uses three options, and no entry sets more than one.
        /// UsesRotarySensor marks the RHS and FDK entries, IsHomematicIp marks the HMIP and HmIP
        /// entries, and UsesSensor marks the two HMW entries. The first three entries here set
        /// none.
        /// </summary>
        [EnumMember(Value = "HM-Sec-SC"), Description("Funk- Tür-/Fensterkontakt"), SecurityOpenClose()]
        HM_Sec_SC,
        [EnumMember(Value = "HM-Sec-SC-2"), Description("Funk- Tür-/Fensterkontakt"), SecurityOpenClose()]
        HM_Sec_SC_2,
        [EnumMember(Value = "HM-Sec-SCo"), Description("Funk- Tür-/Fensterkontakt"), SecurityOpenClose()]
        HM_Sec_SCo,
        /// <summary>
        /// UsesRotarySensor = true is set here and on the next two entries, and nowhere else in the
        /// enum.
        /// </summary>
        [EnumMember(Value = "HM-Sec-RHS"), Description("Funk- Fenster-/Drehgriffkontakt"), SecurityOpenClose(UsesRotarySensor = true)]
        HM_Sec_RHS,
        [EnumMember(Value = "ZEL STG RM FDK"), Description("Funk- Fenster-/Drehgriffkontakt"), SecurityOpenClose(UsesRotarySensor = true)]
        ZEL_STG_RM_FDK,
        [EnumMember(Value = "HM-Sec-RHS-2"), Description("Funk- Fenster-/Drehgriffkontakt"), SecurityOpenClose(UsesRotarySensor = true)]
        HM_Sec_RHS_2,
        /// <summary>
        /// The identifier HM_IP_SWDO adds an underscore that the value HMIP-SWDO does not contain.
        /// The identifier is free-form, and the value is what gets matched.
        /// </summary>
        [EnumMember(Value = "HMIP-SWDO"), Description("Funk- Tür-/Fensterkontakt (HMIP)"), SecurityOpenClose(IsHomematicIp = true)]
        HM_IP_SWDO,
        [EnumMember(Value = "HMIP-SWDO-I"), Description("Funk- Tür-/Fensterkontakt (HMIP)"), SecurityOpenClose(IsHomematicIp = true)]
        HM_IP_SWDO_I, 
        [EnumMember(Value = "HmIP-SRH"), Description("Funk- Tür-/Fensterkontakt (HMIP)"), SecurityOpenClose(IsHomematicIp = true)]
        HmIP_SRH,
        [EnumMember(Value = "HmIP-SWDM"), Description("Funk- Tür-/Fensterkontakt (HMIP)"), SecurityOpenClose(IsHomematicIp = true)]
        HmIP_SWDM,
        [EnumMember(Value = "HmIP-SWDM-B2"), Description("Funk- Tür-/Fensterkontakt (HMIP)"), SecurityOpenClose(IsHomematicIp = true)]
        HmIP_SWDM_B2,
        /// <summary>
        /// UsesSensor = true appears only on the two HMW-Sen-SC-12 entries.
        /// </summary>
        [EnumMember(Value = "HMW-Sen-SC-12-DR"), Description("Schliesserkontakt Sensor W"), SecurityOpenClose(UsesSensor = true)]
        HMW_Sen_SC_12_DR,
        [EnumMember(Value = "HMW-Sen-SC-12-FM"), Description("Schliesserkontakt Sensor W"), SecurityOpenClose(UsesSensor = true)]
        HMW_Sen_SC_12_FM,

        /// <summary>
        /// The Weather group starts here. Every entry uses Weather() with no options, whatever kind
        /// of sensor its description names, so the attribute does not tell the sensor types apart.
        /// </summary>
        [EnumMember(Value = "HM-WDS100-C6-O"), Description("Funk-Kombisensor"), Weather()]
        HM_WDS100_C6_O,
        [EnumMember(Value = "HM-WDS100-C6-O-2"), Description("Funk-Kombisensor"), Weather()]
        HM_WDS100_C6_O_2,
        [EnumMember(Value = "ASH550I"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        ASH550I,
        [EnumMember(Value = "ASH550"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        ASH550,
        [EnumMember(Value = "HM-WDS10-TH-O"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        HM_WDS10_TH_O,
        /// <summary>
        /// The value 263 158 starts with a digit, which a C# identifier cannot do. The member is
        /// therefore named N263_158, with the space turned into an underscore; N263_157 follows the
        /// same pattern.
        /// </summary>
        [EnumMember(Value = "263 158"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        N263_158,
        [EnumMember(Value = "HM-WDS20-TH-O"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        HM_WDS20_TH_O,
        [EnumMember(Value = "HM-WDS40-TH-I"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        HM_WDS40_TH_I,
        [EnumMember(Value = "263 157"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        N263_157,
        [EnumMember(Value = "IS-WDS-TH-OD-S-R3"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        IS_WDS_TH_OD_S_R3,
        [EnumMember(Value = "HM-WDS40-TH-I-2"), Description("Temperatur-Feuchte-Sensor"), Weather()]
        HM_WDS40_TH_I_2,
        [EnumMember(Value = "HM-WDS30-OT2-SM"), Description("Temperatur-Differenz-Sensor"), Weather()]
        HM_WDS30_OT2_SM,
        [EnumMember(Value = "HM-WDS30-T-O"), Description("Temperatur-Differenz-Sensor"), Weather()]
        HM_WDS30_T_O,
        [EnumMember(Value = "HM-WDS30-OT2-SM-2"), Description("Temperatur-Differenz-Sensor"), Weather()]
        HM_WDS30_OT2_SM_2,
        [EnumMember(Value = "HMIP-STHO"), Description("Temperatur- und Luftfeuchtigkeitssensor (HMIP)"), Weather()]
        HMIP_STHO,
        [EnumMember(Value = "HMIP-STHO-A"), Description("Temperatur- und Luftfeuchtigkeitssensor (HMIP)"), Weather()]
        HMIP_STHO_A,
        [EnumMember(Value = "HMIP-STH"), Description("Temperatur- und Luftfeuchtigkeitssensor (HMIP)"), Weather()]
        HMIP_STH,
        [EnumMember(Value = "HMIP-SWO-B"), Description("Funk-Wettersensor (HMIP)"), Weather()]
        HMIP_SWO_B,
        [EnumMember(Value = "HMIP-SWO-PL"), Description("Funk-Wettersensor (HMIP)"), Weather()]
        HMIP_SWO_PL,
        [EnumMember(Value = "HMIP-SWO-PR"), Description("Funk-Wettersensor (HMIP)"), Weather()]
        HMIP_SWO_PR,
        [EnumMember(Value = "HMIP-SLO"), Description("Licht-Sensor (HMIP)"), Weather()]
        HMIP_SLO,
        [EnumMember(Value = "HM-Sen-LI-O"), Description("Licht-Sensor (HMIP)"), Weather()]
        HM_SEN_LI_O,
        [EnumMember(Value = "HMIP-SRD"), Description("Regen-Sensor (HMIP)"), Weather()]
        HMIP_SRD,
        [EnumMember(Value = "HM-Sen-RD-O"), Description("Regen-Sensor (HMIP)"), Weather()]
        HM_SEN_RD_O,
        [EnumMember(Value = "HMIP-SRH"), Description("Wind-Sensor (HMIP)"), Weather()]
        HMIP_SRH,

        /// <summary>
        /// Only HM-Sec-SD and HM-Sec-SD-Generic are tagged SmokeSensor. The other smoke detector
        /// values listed with them carry Ignore, as do the two Team values at the end.
        /// </summary>
        [EnumMember(Value = "HM-Sec-SD"), Description("Funk-Rauchmelder"), SmokeSensor()]
        HM_Sec_SD,
        [EnumMember(Value = "HM-Sec-SD-Generic"), Description("Funk-Rauchmelder"), SmokeSensor()]
        HM_Sec_SD_Generic,
        /// <summary>
        /// HM-Sec-SD-2 keeps a non-empty description but is tagged Ignore. The attribute, not the
        /// text, decides its category.
        /// </summary>
        [EnumMember(Value = "HM-Sec-SD-2"), Description("Funk-Rauchmelder"), Ignore()]
        HM_Sec_SD_2,
        [EnumMember(Value = "HM-Sec-SD-2-Generic"), Description("Funk-Rauchmelder"), Ignore()]
        HM_Sec_SD_2_Generic,
        [EnumMember(Value = "HmIP-SWSD"), Description("Funk-Rauchmelder (HM IP)"), Ignore()]
        HMIp_SWSD,

        /// <summary>
        /// Every entry in the MotionSensor group uses MotionSensor() without options. The HmIP
        /// entries here get no IsHomematicIp flag.
        /// </summary>
        [EnumMember(Value = "HM-Sen-MDIR-WM55"), Description("Funk Bewegungsmelder"), MotionSensor()]
        HM_Sen_MDIR_WM55,
        [EnumMember(Value = "HM-Sen-MDIR-SM"), Description("CuxD Bewegungsmelder"), MotionSensor()]
        HM_Sen_MDIR_SM,
        [EnumMember(Value = "HM-Sec-MDIR-2"), Description("Fun Bewegungsmelder"), MotionSensor()]
        HM_Sec_MDIR_2,
        [EnumMember(Value = "HmIPW-SMI55"), Description("Funk Bewegungsmelder (HMIP)"), MotionSensor()]
        HMIPW_SMI55,
        [EnumMember(Value = "HmIP-SMI55"), Description("Funk Bewegungsmelder (HMIP)"), MotionSensor()]
        HMIP_SMI55,
        [EnumMember(Value = "HmIP-SMI"), Description("Funk Bewegungsmelder (HMIP)"), MotionSensor()]
        HMIP_SMI,
        [EnumMember(Value = "HmIP-SMO"), Description("Funk Bewegungsmelder (HMIP)"), MotionSensor()]
        HMIP_SMO,
        [EnumMember(Value = "HmIP-SMO-A"), Description("Funk Bewegungsmelder (HMIP)"), MotionSensor()]
        HMIP_SMO_A,

        /// <summary>
        /// From here to the end, every member carries Ignore and an empty description. These type
        /// strings still map to a member, just one tagged Ignore rather than a working category.
        /// </summary>
        [EnumMember(Value = "HM-WDC7000"), Description(""), Ignore()]
        HM_WDC7000,

        [EnumMember(Value = "HM-ES-TX-WM"), Description(""), Ignore()]
        HM_ES_TX_WM,

        /// <summary>
        /// VirtualDevices is a plain word rather than a model code. Like the rest of this block, it
        /// carries only Ignore.
        /// </summary>
        [EnumMember(Value = "VirtualDevices"), Description(""), Ignore()]
        VirtualDevices,

        [EnumMember(Value = "HM-OU-CM-PCB"), Description(""), Ignore()]
        HM_OU_CM_PCB,

        [EnumMember(Value = "HM-Sec-SD-Team"), Description(""), Ignore()]
        HM_Sec_SD_Team,

        [EnumMember(Value = "HM-Sec-SD-2-Team"), Description(""), Ignore()]
        HM_Sec_SD_2_Team,

        [EnumMember(Value = "HM-SwI-3-FM"), Description(""), Ignore()]
        HM_SwI_3_FM,
        [EnumMember(Value = "HM-Sen-EP"), Description(""), Ignore()]
        HM_Sen_EP,
        /// <summary>
        /// This is the last member, so it has the highest value. A type appended after it leaves
        /// every existing member's number unchanged.
        /// </summary>
        [EnumMember(Value = "HM-EM-CMM"), Description(""), Ignore()]
        HM_EM_CMM,
    }
}
