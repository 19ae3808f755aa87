/*
 * Describes a command sequence for a region and its device names: the OriginalCommand enum value
 * and its parameter, a list of transformations and a settable Valid flag.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using System.Collections.Generic;

namespace GaldaRel.Models.Configuration
{
    public class CustomCommandSequence
    {
        public string RegionName { get; set; }
        public List<string> HomematicDeviceNames { get; set; }

        public OperationDatapointNameEnum OriginalCommand { get; set; }
        public string OriginalCommandParameter { get; set; }
        public List<CustomCommandSequenceTransformation> Transformations { get; set; }

        public bool Valid { get; set; }
    }
}
