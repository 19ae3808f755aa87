using GaldaRel.Controllers;
using GaldaRel.NetConfig;
using GaldaRel.XmlRpc.Manager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace GaldaRel.XmlRpc;

/// <summary>
/// Second half of the XML-RPC message processing: the constructor and the conversion of the
/// <c>event</c> and <c>system.multicall</c> method calls (as JSON of the XML document) into Homematic events.
/// </summary>
public partial class XmlRpcMessageBackgroundTask
{
    public XmlRpcMessageBackgroundTask(IServiceProvider serviceProvider) : base(serviceProvider)
    {
        BinRpcRequestConverterInitializer = new Lazy<IBinRpcRequestConverter>(() => serviceProvider.GetRequiredService<IBinRpcRequestConverter>());
        RpcClientInstanceManagerInitializer = new Lazy<IRpcClientInstanceManager>(() => serviceProvider.GetRequiredService<IRpcClientInstanceManager>());
        DebugSettings = XmlRpc.DebugSettings.ForGateway();
    }

    /// <summary>
    /// Converts an <c>event(interfaceId, address, key, value)</c> method call into a Homematic event.
    /// </summary>
    /// <param name="requestToken">The <c>methodCall</c> token: <c>{"methodName":"event","params":{"param":[{"value":…},…]}}</c>.</param>
    private bool ProcessEvent(JToken requestToken, out HomematicEvent homematicEvent)
    {
        var values = AsList(requestToken?["params"]?["param"]).Select(p => p?["value"]).ToList();
        return TryCreateEvent(values, out homematicEvent);
    }

    /// <summary>
    /// Converts the <c>event</c> calls of a <c>system.multicall</c> method call into Homematic events.
    /// </summary>
    /// <param name="requestToken">The <c>methodCall</c> token; its single param is the array of the calls, each a struct
    /// with the members <c>methodName</c> and <c>params</c> (an array).</param>
    private bool ProcessMulticall(JToken requestToken, out ICollection<HomematicEvent> homematicEvents)
    {
        homematicEvents = new List<HomematicEvent>();

        var calls = AsList(requestToken?["params"]?["param"])
            .SelectMany(p => AsList(p?["value"]?["array"]?["data"]?["value"]));

        foreach (var call in calls)
        {
            var members = AsList(call?["struct"]?["member"]).ToList();
            var methodName = members.FirstOrDefault(m => (string)m?["name"] == "methodName")?["value"];
            var callParameters = members.FirstOrDefault(m => (string)m?["name"] == "params")?["value"];

            if (!"event".Equals(GetValue(methodName, out _), StringComparison.Ordinal))
            {
                Logger.LogDebug("Ignored rpc method in multicall: {Method}", GetValue(methodName, out _));
                continue;
            }

            var values = AsList(callParameters?["array"]?["data"]?["value"]).ToList();
            if (TryCreateEvent(values, out var homematicEvent))
            {
                homematicEvents.Add(homematicEvent);
            }
        }

        return homematicEvents.Any();
    }

    private static bool TryCreateEvent(IList<JToken> values, out HomematicEvent homematicEvent)
    {
        homematicEvent = null;
        if (values.Count != 4)
        {
            return false;
        }

        homematicEvent = new HomematicEvent
        {
            InterfaceIdentifier = GetValue(values[0], out _),
            DeviceAddress = GetValue(values[1], out _),
            EventKey = GetValue(values[2], out _),
            EventValue = GetValue(values[3], out var valueType),
            EventValueType = valueType,
            EventTime = DateTime.Now
        };
        return true;
    }

    /// <summary>
    /// Gets the text of an XML-RPC value and its type: an untyped value (<c>&lt;value&gt;text&lt;/value&gt;</c>) is a "string",
    /// a typed one (<c>{"boolean":"1"}</c>, <c>{"i4":"5"}</c>, <c>{"double":"0.5"}</c>, …) has the type of its element.
    /// </summary>
    private static string GetValue(JToken value, out string valueType)
    {
        valueType = "string";
        switch (value)
        {
            case null:
                return string.Empty;

            case JValue plainValue:
                return plainValue.Type == JTokenType.Null ? string.Empty : (string)plainValue;

            case JObject typedValue when typedValue.Properties().FirstOrDefault() is { } property:
                valueType = property.Name;
                return property.Value switch
                {
                    JValue { Type: JTokenType.Null } => string.Empty,
                    JValue propertyValue => (string)propertyValue,
                    var other => other.ToString(Newtonsoft.Json.Formatting.None)
                };

            default:
                return value.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    /// <summary>
    /// An XML element converted to JSON is an object when it occurs once and an array when it repeats.
    /// </summary>
    private static IEnumerable<JToken> AsList(JToken token)
    {
        return token switch
        {
            null => Enumerable.Empty<JToken>(),
            JArray array => array,
            { Type: JTokenType.Null } => Enumerable.Empty<JToken>(),
            _ => new[] { token }
        };
    }
}
