/*
 * Formats every message as "[TraceIdentifier] Context: message" and forwards it as a single
 * structured "{Log}" argument at debug, warning or trace level, with or without an exception. For
 * trace id "t1" and the default context, the message "saved" is logged as "[t1] NC: saved".
 */
using Microsoft.Extensions.Logging;

namespace GaldaRel.Controllers.Base;

/// <summary>
/// Adds context and traceId to the log message
/// [TraceId] Context: Message
/// </summary>
public class RequestContextLogger
{
    private string TraceIdentifier { get; }

    private ILogger Logger { get; }

    /// <summary>
    /// "NC" is used until SetContext replaces it; the new context then applies to all later
    /// messages from this instance.
    /// </summary>
    private string Context { get; set; } = "NC";

    public RequestContextLogger(string traceIdentifier, ILogger logger)
    {
        TraceIdentifier = traceIdentifier;
        Logger = logger;
    }

    public void SetContext(string context)
    {
        Context = context;
    }

    public void LogDebug(Exception exception, string message)
    {
        var logmessage = $"[{TraceIdentifier}] {Context}: {message}";
        Logger.LogDebug(exception,"{Log}", logmessage);
    }

    public void LogDebug(string message)
    {
        var logmessage = $"[{TraceIdentifier}] {Context}: {message}";
        Logger.LogDebug("{Log}", logmessage);
    }

    public void LogWarning(Exception exception, string message)
    {
        var logmessage = $"[{TraceIdentifier}] {Context}: {message}";
        Logger.LogWarning(exception, "{Log}", logmessage);
    }

    public void LogWarning(string message)
    {
        var logmessage = $"[{TraceIdentifier}] {Context}: {message}";
        Logger.LogWarning( "{Log}", logmessage);
    }

    public void LogTrace(string message)
    {
        var logmessage = $"[{TraceIdentifier}] {Context}: {message}";
        Logger.LogTrace("{Log}", logmessage);
    }
}
