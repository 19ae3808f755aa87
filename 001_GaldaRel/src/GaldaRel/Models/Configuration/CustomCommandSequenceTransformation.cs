using System;
using GaldaRel.Enums;

namespace GaldaRel.Models.Configuration;

/// <summary>
/// One transformation step of a configured custom command sequence: the command sent instead of the original one.
/// </summary>
public class CustomCommandSequenceTransformation
{
    /// <summary>
    /// The command to send, the name of an operation datapoint ("turnOn", "pressShort", "setPercentage", ...).
    /// </summary>
    public string Command { get; set; }

    /// <summary>
    /// The value sent with the command (for commands other than turnOn/turnOff/pressShort/pressLong).
    /// </summary>
    public string CommandParameter { get; set; }

    /// <summary>
    /// The command names an operation datapoint.
    /// </summary>
    public bool Valid => Enum.TryParse(Command, out OperationDatapointNameEnum command) && command != OperationDatapointNameEnum.none;
}
