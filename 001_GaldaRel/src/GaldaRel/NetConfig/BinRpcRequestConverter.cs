/*
 * Turns a queued binary RPC request into HomematicEvent objects and reports whether any were
 * found. TryGetEvents walks each request parameter that is enumerable and passes every
 * Dictionary<String, Object> entry that has a "methodName" key to HandleDictionary.
 * HandleDictionary first recurses into a nested methodName dictionary, then builds an event
 * through HandleParameters when "params" is a four-element list. All calls add to the one event
 * list created in TryGetEvents, and after each successful dictionary every event collected so far
 * is stamped with the source document.
 */
using DALDANEX.DependencyInjection.Attributes;

namespace GaldaRel.NetConfig;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using XmlRpc.Base;

using GaldaRel.Controllers;
using GaldaRel.XmlRpc;

[AutoRegisterSingleton(typeof(IBinRpcRequestConverter))]
public class BinRpcRequestConverter(IServiceProvider serviceProvider) : RpcHandler(serviceProvider), IBinRpcRequestConverter
{
    /// <summary>
    /// Reads the list positionally as interface identifier, device address, key and value; the
    /// first three are cast to String, so any other type there throws InvalidCastException. The
    /// value's runtime type picks the type label, Int64 maps to "i4", and unmatched types fall back
    /// to "string". For example, a Boolean true gives EventValueType "boolean" and EventValue
    /// "True".
    /// </summary>
    private static HomematicEvent HandleParameters(List<Object> parameters, String remoteAddress)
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

        var homematicEvent = new HomematicEvent
        {
            InterfaceIdentifier = interfaceIdentifier,
            DeviceAddress = deviceAddress,
            EventKey = key,
            EventValue = value.ToString(),
            EventValueType = type,
            EventTime = DateTime.Now
        };

        return homematicEvent;
    }

    /// <summary>
    /// Returns true when this level added an event; otherwise it returns whether the shared
    /// collection already holds any, so an event found by the nested call still yields true.
    /// </summary>
    private static Boolean HandleDictionary(IReadOnlyDictionary<String, Object> dictionary, String remoteAddress, ICollection<HomematicEvent> homematicEvents)
    {
        var methodNameObject = dictionary["methodName"];

        // Nested dictionaries are visited before this level's params, so inner events are added
        // ahead of outer ones.
        if (methodNameObject is Dictionary<String, Object> dictionaryMethodName)
        {
            HandleDictionary(dictionaryMethodName, remoteAddress, homematicEvents);
        }

        if (!dictionary.ContainsKey("params"))
        {
            return homematicEvents.Any();
        }

        var p = dictionary["params"] as List<Object>;

        if (p == null)
        {
            return homematicEvents.Any();
        }

        // Only a list of exactly four entries forms an event; any other length is ignored
        // silently.
        if (p.Count != 4)
        {
            return homematicEvents.Any();
        }

        homematicEvents.Add(HandleParameters(p, remoteAddress));
            
        return true;
    }

    /// <summary>
    /// A string parameter passes the IEnumerable check but enumerates as characters, none of which
    /// is a dictionary, so it contributes nothing. The out collection is always a new list, empty
    /// when nothing matched.
    /// </summary>
    public Boolean TryGetEvents(EnqueuedRpcEventDocument rpcDocument, out ICollection<HomematicEvent> homematicEvents)
    {
        var request = rpcDocument.Request;
        var remoteAddress = request.RemoteAddress;
        homematicEvents = new List<HomematicEvent>();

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

                if (HandleDictionary(dictionary, remoteAddress, homematicEvents))
                {
                    // ToList copies the collection, then SetSource runs on every event gathered so
                    // far, so events from earlier dictionaries are stamped again with the same
                    // document.
                    homematicEvents.ToList().ForEach(e => e.SetSource(rpcDocument));
                }
            }
        }

        return homematicEvents.Any();
    }
}
