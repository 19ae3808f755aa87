/*
 * Describes one Homematic channel to query, with its ID, rooms, device and channel names, and the
 * set of information kinds wanted from it. AddQueryInformation keeps that set free of duplicates.
 * Each boolean property reports whether one kind was added. MissingTradeInformation is the one
 * derived case: it is true only when MissingTrade was added without any of the functional kinds it
 * lists.
 */
using System.Collections.Generic;

namespace GaldaRel.Models.Channels
{
    using Homematic = GaldaRel.Homematic;

    public class HomematicQueryChannel
    {
        /// <summary>
        /// Used as a small set; membership matters and order does not.
        /// </summary>
        private List<Homematic.HomematicQueryChannelInformationEnum> QueryInformations { get; }

        public HomematicQueryChannel()
        {
            QueryInformations = new List<Homematic.HomematicQueryChannelInformationEnum>();
        }

        /// <summary>
        /// Adding a kind that is already present is ignored, so each kind appears at most once.
        /// </summary>
        public void AddQueryInformation(Homematic.HomematicQueryChannelInformationEnum queryInformation)
        {
            if (QueryInformations.Contains(queryInformation))
            {
                return;
            }

            QueryInformations.Add(queryInformation);
        }

        /// <summary>
        /// Stays 0 until assigned.
        /// </summary>
        public int IseId { get; set; }

        /// <summary>
        /// Null until assigned; an empty list and null are distinct states here.
        /// </summary>
        public List<string>? Rooms { get; set; }

        public string? Devicename { get; set; }

        public string? Channelname { get; set; }

        /// <summary>
        /// Each of these properties is a membership test on QueryInformations and changes as kinds
        /// are added.
        /// </summary>
        public bool DoorShutterInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.DoorShutterInformation);

        public bool WindowShutterInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.WindowShutterInformation);

        public bool HeaterStateInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.HeaterStateInformation);

        public bool TemperatureInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.TemperatureInformation);

        public bool HumidityInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.HumidityInformation);

        public bool LightStateInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.LightStateInformation);

        public bool LouvreStateInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.LouvreStateInformation);

        public bool SocketStateInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.SocketStateInformation);

        public bool PowerInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.PowerInformation);

        public bool RainingStateInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.RainingStateInformation);

        public bool WindInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.WindInformation);

        public bool SunshineInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.SunshineInformation);

        public bool BrightnessInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.BrightnessInformation);

        public bool MotionInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.MotionInformation);

        public bool AlarmTestErrorInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.AlarmTestErrorInformation);

        public bool SmokeAlarmInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.SmokeAlarmInformation);

        public bool SmokeChamberErrorInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.SmokeChamberErrorInformation);

        /// <summary>
        /// LowbatInformation is not among the kinds that MissingTradeInformation rules out.
        /// </summary>
        public bool LowbatInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.LowbatInformation);

        /// <summary>
        /// True only if MissingTrade was added and none of the 17 listed kinds were. For example,
        /// MissingTrade alone gives true, MissingTrade plus TemperatureInformation gives false, and
        /// MissingTrade plus LowbatInformation still gives true.
        /// </summary>
        public bool MissingTradeInformation => QueryInformations.Contains(Homematic.HomematicQueryChannelInformationEnum.MissingTrade) && !DoorShutterInformation && !WindowShutterInformation && !HeaterStateInformation && !TemperatureInformation && !HumidityInformation && !LightStateInformation && !SocketStateInformation && !PowerInformation && !RainingStateInformation && !WindInformation && !SunshineInformation && !BrightnessInformation && !LouvreStateInformation && !MotionInformation && !SmokeAlarmInformation && !SmokeChamberErrorInformation && !AlarmTestErrorInformation;
    }
}
