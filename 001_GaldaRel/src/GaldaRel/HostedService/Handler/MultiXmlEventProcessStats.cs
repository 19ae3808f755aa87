/*
 * Holds settable, serializable values: two run flags, an optional array of XmlEventProcessStats,
 * two millisecond durations, an event total and a remaining-in-queue count. It has no behavior,
 * and its parameterless constructor lets serializers create it.
 */
using System;
using GaldaRel.XmlRpc;

// ReSharper disable once CheckNamespace

namespace GaldaRel.HostedService.Handler;

[Serializable]
public class MultiXmlEventProcessStats
{
    // ReSharper disable once UnusedMember.Global
    public MultiXmlEventProcessStats()
    {
    }

    public bool EmptyRun { get; set; }
    public bool ExceptionRun { get; set; }
    public XmlEventProcessStats[]? ParallelProcessStats { get; set; }
    public int DequeueEventsMilliseconds { get; set; }
    public int HandleEventsMilliseconds { get; set; }
    public int TotalNumberOfEvents { get; set; }
    public int RemainingInQueue { get; set; }
}
