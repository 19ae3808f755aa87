/*
 * Tracks one received RPC event through processing with outcome flags and a nullable timestamp for
 * each stage, so stages that never ran serialize as null. The raw XML document and the parsed
 * BinRpc request are excluded from JSON, so a serialized record holds only the interface type,
 * flags and timestamps.
 */
using System;
using Newtonsoft.Json;
using System.Xml.Linq;
using GaldaRel.XmlRpc;

namespace GaldaRel.Controllers;

[Serializable]
public class EnqueuedRpcEventDocument
{
    public BidCosInterface InterfaceType { get; set; } 

    public bool ConvertFailed { get; set; } = false;

    public bool Ignored { get; set; } = false;
    public bool Skipped { get; set; } = false;
    public bool Failed { get; set; } = false;

    [JsonIgnore]
    public XDocument? Document { get; set; }

    [JsonIgnore]
    public BinRpcRequest? Request { get; set; }

    public DateTime? R1_ReceivedAt { get; set; }
    public DateTime? R2_EnqueuedAt { get; set; }
    public DateTime? R3_DequeuedAt { get; set; }
    public DateTime? R4_ChunkedAt { get; set; }

    public DateTime? R5_ProcessBeginAt { get; set; }
    public DateTime? R6_ConvertedBeginAt { get; set; }
    public DateTime? R7_ConvertedEndAt { get; set; }
    public DateTime? R8_AnalyzedBeginAt { get; set; }
    public DateTime? R9_AnalyzedEndAt { get; set; }
    public DateTime? RA_ProcessEndAt { get; set; }

    public DateTime? RB_HandledBeginAt { get; set; }
    public DateTime? RC_HandledAt { get; set; }
}
