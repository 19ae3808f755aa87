/*
 * Keeps per-session Alexa state in a thread-safe dictionary keyed by session id.
 * AddOrUpdateSession creates an entry on first use and sets its expiry to thirty minutes after
 * each call. GetSession reads an entry back, optionally cast to a typed payload such as the on/off
 * device data class, and RemoveSession drops it. The payload lives in the untyped SessionData
 * property, so the code that writes it and the code that reads it must agree on its type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;

namespace GaldaRel.Controllers;

public class AlexaSessionCache
{
    private ConcurrentDictionary<string, AlexaSessionInformation> Sessions { get; }

    public AlexaSessionCache()
    {
        Sessions = new ConcurrentDictionary<string, AlexaSessionInformation>();
    }

    private AlexaSessionInformation CreateNewSession(string sessionId)
    {
        return new AlexaSessionInformation
        {
            SessionId = sessionId,
            CreatedAt = DateTime.Now
        };
    }

    /// <summary>
    /// Returns null both when the session is missing and when its SessionData is not a T, because
    /// the as cast yields null on a type mismatch.
    /// </summary>
    public T? GetSession<T>(string sessionId) where T : class
    {
        var session = GetSession(sessionId);
        return session?.SessionData as T;
    }

    public AlexaSessionInformation? GetSession(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return null;
        }

        if (Sessions.TryGetValue(sessionId, out var session))
        {
            return session;
        }

        return null;
    }

    public void RemoveSession(string sessionId)
    {
        Sessions.TryRemove(sessionId, out _);
    }

    public AlexaSessionInformation? AddOrUpdateSession(string sessionId)
    {
        // A new session object is built on every call, even when the id already exists; GetOrAdd
        // then discards it and returns the stored one, so CreatedAt keeps the time of the first
        // call.
        var updatedValue = Sessions.GetOrAdd(sessionId, CreateNewSession(sessionId));

        //Update the cache lifetimes
        updatedValue.ExpiresAt = DateTime.Now.AddMinutes(30);

        return updatedValue;
    }
}

public class AlexaSessionDataTurnedOnOffDevices
{
    public Dictionary<int, AlexaSmartHomeDevice>? OnOffDevices { get; set; }

    public List<MasterValuesQueryResult>? MasterValues { get; set; }

    public List<AlexaSmartHomeDevice>? TurnedOffDevices { get; set; }

    public List<AlexaSmartHomeDevice>? TurnedOnDevices { get; set; }

    public AlexaSmartHomeDevice? SetVariableDevice { get; set; }

    public OnYesActionEnum OnYesAction { get; set; }

    public OnYesOnOffActionEnum OnYesOnOffAction { get; set; }

    public string? TellWhichSpeechData { get; set; }
}

public class AlexaSessionInformation
{
    public string? SessionId { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime ExpiresAt { get; set; }
    /// <summary>
    /// Untyped payload; GetSession&lt;T&gt; casts it back to the caller's type.
    /// </summary>
    public object? SessionData { get; set; }
}
