/*
 * Carries a log level and a list of log lines as data for one event.
 */
namespace GaldaRel.NetConfig.Events
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Extensions.Logging;

    public class RouterLogEventArgs : EventArgs
    {
        public LogLevel LogLevel { get; set; }

        public List<string> LogEntries { get; set; }
    }
}
