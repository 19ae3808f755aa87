/*
 * Adds an additional device action to the list only when it is not null, then returns that same
 * list as a non-generic IEnumerable.
 */
namespace GaldaRel.Homematic.Entities.Attributes
{
    using System.Collections.Generic;
    using GaldaRel.Homematic.Entities.Attributes.Base;
    using GaldaRel.Homematic.Enums;

    public static class AdditionalDeviceActionExtensions
    {
        public static System.Collections.IEnumerable AddIfNotNull(this List<AdditionalDeviceAction> actions, AdditionalDeviceAction action)
        {
            if (action != null)
            {
                actions.Add(action);
            }

            return actions;
        }
    }
}
