/*
 * Carries a success flag, an optional message and the client log entries as one result object, all
 * three set through the constructor.
 */
using System.Collections.Generic;
using GaldaRel.Models.ClientLog;

namespace GaldaRel.Controllers;

public class ClientLogs
{
    public bool Successfully { get; set; }
    public string? Message { get; set; }
    public IEnumerable<GaldaRelClientLogEntry>? LogEntries { get; set; }

    public ClientLogs(bool successfully, string? message, IEnumerable<GaldaRelClientLogEntry>? logEntries)
    {
        Successfully = successfully;
        Message = message;
        LogEntries = logEntries;
    }
}
