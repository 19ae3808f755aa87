using GaldaRel.Controllers;

namespace GaldaRel.XmlRpc.Interfaces;

/// <summary>
/// Processes a chunk of XML-RPC/BIN-RPC event documents received from the CCUs.
/// </summary>
public interface IXmlRpcMessageBackgroundTask
{
    /// <summary>
    /// Converts the documents into Homematic events and handles them; returns the processing stats
    /// when <paramref name="withStats"/> is set, else null.
    /// </summary>
    Task<XmlEventProcessStats> Run(EnqueuedRpcEventDocument[] documents, bool withStats);
}
