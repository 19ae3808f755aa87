using System;
using System.Reflection;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;

namespace GaldaRel.ConnectedDevices.Extensions
{
    // Attribute that maps an enum member to a HomematicStatus.
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class MapsToHomematicStatusAttribute : Attribute
    {
        public HomematicStatusEnum HomematicStatus { get; private set; }

        public MapsToHomematicStatusAttribute(HomematicStatusEnum homematicStatus)
        {
            HomematicStatus = homematicStatus;
        }
    }

    /// <summary>
    /// Extension that reads the HomematicStatus declared on an enum member through
    /// MapsToHomematicStatusAttribute.
    /// </summary>
    public static class HomematicStatusExtensions
    {

        /// <summary>
        /// This extension method uses reflection to obtain the MapsToHomematicStatusAttribute for an enum member, and returns
        /// the HomematicStatus property value.
        /// </summary>
        public static HomematicStatusEnum ToHConnectStatus(this Enum enumMember)
        {
            var enumType = enumMember.GetType();
            var memberInfo = enumType.GetMember(enumMember.ToString());

            // Only the attribute declared on the member itself is read; a member without it throws
            // instead of falling back to a default status.
            var attribute = memberInfo[0].GetCustomAttribute<MapsToHomematicStatusAttribute>(false);

            if (attribute == null)
            {
                throw new InvalidOperationException(
                    $"Enum member '{enumMember}' of enumeration '{enumType}' does not map to a HomematicStatus");
            }

            return attribute.HomematicStatus;
        }
    }
}
