/*
 * Represents one parsed Homematic RPC event: device address, key, value and value type, plus a
 * link to its queued source document. The event key is parsed once into a HomematicEventToReport
 * value, and an event whose key does not parse counts as ignored. GetReportableDevice looks up the
 * user's gateway in the client directory and collects the discovered Alexa devices that belong to
 * the event's device address.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc.Enums;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Controllers;

public class HomematicEvent
{
    private HomematicEventToReport? _eventToReport;

    public EnqueuedRpcEventDocument? SourceDocument { get; private set; }

    public void SetSource(EnqueuedRpcEventDocument document)
    {
        SourceDocument = document;
    }

    public DateTime EventTime { get; set; }
    public string? InterfaceIdentifier { get; set; }
    public string? DeviceAddress { get; set; }
    public string? Channelname { get; set; }
    public string? Devicename { get; set; }
    public string? EventKey { get; set; }
    public string? EventValue { get; set; }    
    public string? EventValueType { get; set; }    
    public string? Eventname { get; set; }

    /// <summary>
    /// Boolean values arrive as "1" or "0" and are mapped to "true" or "false"; other boolean
    /// strings and all other types pass through unchanged.
    /// </summary>
    public string? StatelistValue
    {
        get
        {
            return (EventValueType) switch
            {
                "boolean" => EventValue switch
                {
                    "1" => "true",
                    "0" => "false",
                    _ => EventValue,
                },
                _ => EventValue,
            };
        }
    }
    public HomematicEventToReport HomematicEventToReport
    {
        get
        {
            // The parse result is cached on first read, so changing EventKey afterwards does not
            // change the reported kind.
            if (_eventToReport is not null)
            {
                return _eventToReport.Value;
            }

            _eventToReport = HomematicEventToReportExtensions.TryParse(EventKey, out var temp) ? temp : HomematicEventToReport.Invalid;

            return _eventToReport.Value;
        }
    }

    public bool IsIgnoredEvent
    {
        get
        {
            return (HomematicEventToReport == HomematicEventToReport.Invalid);
        }
    }

    public Tuple<List<AlexaSmartHomeDevice>, ICcuGateway>? GetReportableDevice(IHConnectClientDirectory clientDirectory, string? username)
    {
        // Check if a reportable device known

        if (!clientDirectory.TryGetGateway(username, out var gateway) ||
            (gateway.DiscoveredDevices is null) ||
            (!gateway.DiscoveredDevices.Any()))
        {
            return null;
        }

        // Matches on the address plus an underscore, so address "ABC" finds "ABC_1" but not
        // "ABCD_1". The returned list may be empty, while null means there is no gateway or it has
        // no discovered devices.
        var deviceEvents = gateway.DiscoveredDevices.Where(dd => dd.ApplianceId.StartsWith(DeviceAddress + "_")).ToList();
        return new Tuple<List<AlexaSmartHomeDevice>, ICcuGateway>(deviceEvents, gateway);
    }

    public void LogEvent(ILogger logger)
    {
        // Written at trace level and tagged IGN or OK depending on whether the key parsed.
        logger.LogTrace(IsIgnoredEvent ? $"XMLEVT [IGN]: {this}" : $"XMLEVT [OK]: {this}");
    }

    // ToString override
    public override string ToString()
    {
        return $"{InterfaceIdentifier} ==> [{DeviceAddress}] {EventKey}: <{EventValueType}> {EventValue}";
    }
}
