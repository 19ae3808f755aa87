using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;
using GaldaRel.Enums;
using GaldaRel.Models.Configuration;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// An operatable channel of an device that represents a subset of all channels
/// that understand the same semantics and methods like SET_COLOR and SET_TEMPERATURE etc.
/// </summary>
public class OperatableChannel: IEquatable<OperatableChannel>
{
    /// <summary>
    /// Encapsulation of all instances of the current channel
    /// Each instance of a device discovery properties represents an instance (e.g., 'ColorController', 'Toggle')
    /// that encapsulates, multiple properties such as capability resources and a description of the current context
    /// </summary>
    private readonly Dictionary<AlexaSmartHomeInterface, DeviceDiscoveryProperties> _deviceDiscoveryPropertiesMap = new();
    
    /// <summary>
    /// Returns the encapsulated device discovery properties for a certain interface type
    /// </summary>
    /// <param name="interfaceType">The interface type to retrieve it for</param>
    /// <param name="properties">The found instance incluing the properties</param>
    /// <returns>True if an instance is present for that interface type</returns>
    public bool TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface interfaceType, out DeviceDiscoveryProperties? properties)
        => _deviceDiscoveryPropertiesMap.TryGetValue(interfaceType, out properties);

    /// <summary>
    /// Instance names are only valid in context of a device and are now channel based
    /// This method returns true if there is an interface instance encapsulated
    /// with the provided instance name.
    /// </summary>
    /// <param name="instanceName">The instance name</param>
    /// <returns>True when an instance was found</returns>
    public bool HasInstancePropertiesFor(string instanceName)
        => _deviceDiscoveryPropertiesMap.Any(pm => pm.Value.InstanceName.Equals(instanceName, StringComparison.OrdinalIgnoreCase));
    
    /// <summary>
    /// Assigns additional properties to a discovered channel by mapping those
    /// </summary>
    /// <param name="interfaceType">The type of the instance</param>
    /// <param name="instanceName">The unique instance name</param>
    /// <param name="semantics">The semantics of the interface</param>
    /// <param name="resources">The capability resources</param>
    /// <param name="presets">The predefined presets of a certain instance</param>
    /// <param name="additionalResources">Optionally additional resources</param>
    public OperatableChannel WithPropertiesFor(AlexaSmartHomeInterface interfaceType, string instanceName,
        AlexaSemantics? semantics = null, CapabilityResources? resources = null, IPreset[]? presets = null,
        params (string key, object value)[] additionalResources)
    {
        // InstanceName is stored as given, but HasInstancePropertiesFor matches it ignoring case.
        // 'Toggle' and 'toggle' therefore count as the same instance on this channel, even under
        // different interface types.
        var properties = new DeviceDiscoveryProperties { Semantics = semantics, CapabilityResources = resources, InstanceName = instanceName, Presets = presets};
        // Pairs are handed to AdditionalResources.Add in the given order, and repeated keys in one
        // call get whatever that collection does on a duplicate key. With no extra arguments the
        // params array is empty and nothing is added.
        additionalResources.ToList().ForEach(ar => properties.AdditionalResources.Add(ar.key, ar.value));
        // Dictionary.Add throws ArgumentException when this channel already holds properties for
        // the same interface type. A second call with that type therefore fails and leaves the
        // first entry in place. Each interface type is registered at most once per channel.
        _deviceDiscoveryPropertiesMap.Add(interfaceType, properties);

        // Returns the same instance so configuration calls can be chained, e.g.
        // WithPropertiesFor(...).AddOperationDatapoint(...).
        return this;
    }

    /// <summary>
    /// Defines a value as a connected channel when a connected value is present that shall
    /// be enqueued to be executed before the current channel is handled.
    /// </summary>
    /// <param name="connectedChannelIndex">The positional index of the current channel
    /// as part of the overall connected channels</param>
    /// <param name="valueToSetAsConnectedChannel">The value to set for that channel</param>
    /// <returns></returns>
    public OperatableChannel AsConnectedChannel(int connectedChannelIndex, string valueToSetAsConnectedChannel)
    {
        // Both values are set together. A channel never passed through here keeps
        // ConnectedChannelIndex 0 and a null ValueToSetAsConnectedChannel. An index of 0 alone
        // therefore does not tell a connected channel at position 0 from an unconnected one; the
        // value does.
        ValueToSetAsConnectedChannel = valueToSetAsConnectedChannel;
        // No range check is made, so negative or repeated indexes are stored as given.
        ConnectedChannelIndex = connectedChannelIndex;

        // Returns this so the call can be chained after construction.
        return this;
    }
    
    /// <summary>
    /// Represents the actions that can be performed per channel
    /// </summary>
    public List<OperationDatapointNameEnum> Actions { get; set; } = new();

    /// <summary>
    /// A custom value that shall be set for a certain datapoint when
    /// this channel is part of 'AlexaLinkedChannelMapping'
    /// </summary>
    public string? ValueToSetAsConnectedChannel { get; set; }

    /// <summary>
    /// Represents the connected channel index in the list of 'AlexaLinkedChannelMapping'
    /// when positive
    /// </summary>
    public int ConnectedChannelIndex { get; set; }

    /// <summary>
    /// Represents custom linked channels which have to be handled first
    /// </summary>
    public List<OperatableChannel> ConnectedChannels { get; } = new();

    /// <summary>
    /// Compares the items for equality by comparing device id and friendly name
    /// </summary>
    /// <param name="other">The other instance to compare against</param>
    /// <returns>True if both instance are representing the same instance</returns>
    public bool Equals(OperatableChannel? other)
        => ApplianceId == other?.ApplianceId && FriendlyName == other?.FriendlyName;

    /// <summary>
    /// Represents the unique appliance id of that device in the Amazon Cloud System + the unique channel id of the channel
    /// </summary>
    public string? ApplianceId { get; set; }

    /// <summary>
    /// The friendly name of the channel to represent it in the Amazon Alexa Cloud
    /// </summary>
    public string? FriendlyName { get; set; }

    /// <summary>
    /// The friendly description of the channel to represent it in the Amazon Alexa Cloud
    /// </summary>
    public string? FriendlyDescription { get; set; }

    /// <summary>
    /// The operational datapoint ISE-IDs of the current channel by datapoint type
    /// </summary>
    public Dictionary<OperationDatapointNameEnum, int> OperationDatapointIseIds { get; set; } = new();

    /// <summary>
    /// Adds an operational datapoint ISE-ID that belongs to a certain channel
    /// </summary>
    /// <param name="datapoint">The datapoint type of that ISE</param>
    /// <param name="iseId">The identifier that belongs to it</param>
    /// <returns></returns>
    public OperatableChannel AddOperationDatapoint(OperationDatapointNameEnum datapoint, int iseId)
    {
        // Indexer assignment overwrites an existing ISE-ID for the same datapoint type instead of
        // throwing, unlike the Add in WithPropertiesFor. The last call for a datapoint type wins.
        OperationDatapointIseIds[datapoint] = iseId;

        // Returns this so further datapoints can be chained onto the same channel.
        return this;
    }

    /// <summary>
    /// Represents the room(s) of that channel and specifies on which rooms(s) it shall the operated
    /// </summary>
    public List<string> Rooms { get; set; } = new();

    /// <summary>
    /// Represents the trade(s) of that channel and specifies on which trade(s) it shall the operated
    /// </summary>
    public List<string> Trades { get; set; } = new();

    /// <summary>
    /// Represents the scopes of that channel and specifies on which scopes(s) it shall the operated
    /// </summary>
    public HashSet<string> Scopes { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Determines whether the current channel has scopes assigned
    /// </summary>
    /// <returns>True if at least one scope is available</returns>
    public bool HasScopesAssigned()
        => Scopes.Any();

    /// <summary>
    /// Determines whether the current channel can be handled depending on the current scopes
    /// </summary>
    /// <param name="allowedWithoutScope">True if it can always be accessed when it has no scope attached</param>
    /// <param name="allowIfAll">True when it can be accessed without further checking, when the channel has the
    /// 'All' scope attached</param>
    /// <param name="scopes">One of the following scopes: Homematic, Hue, Both</param>
    /// <returns></returns>
    public bool ScopeAccess(bool allowedWithoutScope, bool allowIfAll, params string[] scopes)
        => (allowedWithoutScope && !Scopes.Any()) || (allowIfAll && (Scopes.Contains("All") || Scopes.Contains("Alle"))) ||
           scopes.Contains("Homematic", StringComparer.OrdinalIgnoreCase) ||
           scopes.Any(scope => Scopes.Contains(scope));

    /// <summary>
    /// The ISE-ID that belongs to this channel
    /// </summary>
    public int ChannelIseId { get; set; }

    /// <summary>
    /// Custom command sequences that are supported by the current device
    /// </summary>
    public IEnumerable<CustomCommandSequence> CustomCommandSequences { get; set; }
        = Enumerable.Empty<CustomCommandSequence>();

    /// <summary>
    /// True if this channel shall not be handled as part of automatic device discovery
    /// and be ignored instead (when set in config file)
    /// </summary>
    public bool IgnoreChannel { get; set; }

    /// <summary>
    /// Represents the position (index) of this channel in its overall device
    /// </summary>
    public int ChannelIndex { get; set; }

    /// <summary>
    /// Implicit casting to a string representation 
    /// </summary>
    /// <returns></returns>
    public override string? ToString()
        => FriendlyName;

    /// <summary>
    /// Determines the device that this channel belongs to
    /// </summary>
    public Device? Device { get; set; }
}
