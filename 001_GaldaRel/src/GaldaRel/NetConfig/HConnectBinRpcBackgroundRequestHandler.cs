/*
 * Handles a binary RPC request by the same parameter walk as the converter, but each event is
 * logged and enqueued on an instance queue instead of returned. The interface identifier of every
 * event gets "@" and the request's remote address appended. HandleXmlRpcRequestInBackground sets
 * RemoteAddress first, because HandleParameters reads it, then drains the queue into a list and
 * returns the result of the inherited HandleEvents. RemoteAddress and the queue are shared by all
 * calls on one instance.
 */
using DALDANEX.DependencyInjection.Attributes;

namespace GaldaRel.NetConfig;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.Base;

using GaldaRel.Controllers;

public class HConnectBinRpcBackgroundRequestHandler(IServiceProvider serviceProvider) : RpcHandler(serviceProvider)
{
    /// <summary>
    /// Overwritten at the start of each request; a concurrent request on the same instance would
    /// change the suffix used by the other.
    /// </summary>
    private String RemoteAddress { get; set;}

    /// <summary>
    /// Collects events while the request is walked; emptied at the end of each
    /// HandleXmlRpcRequestInBackground call.
    /// </summary>
    private ConcurrentQueue<HomematicEvent> EventsToHandle { get; } = new();

    private void HandleParameters(List<Object> parameters)
    {
        var realValues = parameters.ToArray();

        var interfaceIdentifier = (String)realValues[0];
        var deviceAddress = (String)realValues[1];
        var key = (String)realValues[2];
        var value = realValues[3] as Object;

        var type = value switch
        {
            Int32 => "int",
            Int64 => "i4",
            double => "double",
            String => "string",
            Boolean => "boolean",
            DateTime => "dateTime.iso8601",
            _ => "string",
        };

        // The identifier becomes the interface name, "@", then the sender's remote address, which
        // separates the same interface reported by different senders.
        var homematicEvent = new HomematicEvent
        {
            InterfaceIdentifier = interfaceIdentifier + "@" + RemoteAddress,
            DeviceAddress = deviceAddress,
            EventKey = key,
            EventValue = value.ToString(),
            EventValueType = type,
            EventTime = DateTime.Now
        };

        homematicEvent.LogEvent(Logger);
        EventsToHandle.Enqueue(homematicEvent);
    }

    private void HandleDictionary(Dictionary<String, Object> dictionary)
    {
        var methodNameObject = dictionary["methodName"];

        if (methodNameObject is Dictionary<String, Object> dictionaryMethodName)
        {
            HandleDictionary(dictionaryMethodName);
        }

        if (!dictionary.ContainsKey("params"))
        {
            return;
        }

        var p = dictionary["params"] as List<Object>;

        if (p == null)
        {
            return;
        }

        // Parameter lists of any length other than four are skipped without logging.
        if (p.Count != 4)
        {
            return;
        }
        HandleParameters(p);
    }

    public async Task<Int32> HandleXmlRpcRequestInBackground(BinRpcRequest request)
    {
        RemoteAddress = request.RemoteAddress;

        foreach (var paramObject in request.Parameters)
        {
            var t = paramObject.GetType();

            if (!typeof(IEnumerable).IsAssignableFrom(t))
            {
                continue;
            }

            var enumerable = paramObject as IEnumerable;

            if (enumerable == null)
            {
                continue;
            }

            foreach (var enumObject in enumerable)
            {
                var dictionary = enumObject as Dictionary<String, Object>;
                if (dictionary == null)
                    continue;

                if (!dictionary.ContainsKey("methodName"))
                    continue;

                HandleDictionary(dictionary);
            }
        }

        List<HomematicEvent> events = [];

        // TryDequeue already returns false on an empty queue; the loop drains every queued event,
        // including any enqueued by another call on this instance.
        while (!EventsToHandle.IsEmpty && EventsToHandle.TryDequeue(out var e))
        {
            events.Add(e);
        }

        return await this.HandleEvents(events);
    }
}
