using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;

/// <summary>
/// Represents the informations of a connected component of the HUE Bridge.
/// The structure is described in the official HUE developer guide
/// </summary>
public class HueLight
{
    /// <summary>
    /// Index of the component. Must be unique in the entire configuration.
    /// </summary>
    [JsonProperty("Index")]
    public Int32 Index { get; set; }

    /// <summary>
    /// Read from the JSON key "type".
    /// </summary>
    [JsonProperty("type")]
    public String ComponentType { get; set; }

    [JsonProperty("name")]
    public String Name { get; set; }

    [JsonProperty("modelid")]
    public String ModelId { get; set; }

    [JsonProperty("productid")]
    public String ProductId { get; set; }

    [JsonProperty("productname")]
    public String Product { get; set; }

    [JsonProperty("swversion")]
    public String SoftwareVersion { get; set; }

    [JsonProperty("swconfigid")]
    public String SoftwareVersionConfigId { get; set; }

    [JsonProperty("state")]
    public HueState State { get; set; }

    [JsonProperty("config")]
    public HueComponentConfiguration Configuration { get; set; }

    [JsonProperty("capabilities")]
    public HueCapabilities Capabilities { get; set; }

    [JsonProperty("swupdate")]
    public HueUpdate Update { get; set; }

    [JsonProperty("manufacturername")]
    public String Manufacturer { get; set; }

    [JsonProperty("uniqueid")]
    public String UniqueId { get; set; }

    /// <summary>
    /// Derived id that is not serialized. Index 3 gives 503000, so it stays unique only while Index
    /// is unique, as the summary requires.
    /// </summary>
    [JsonIgnore]
    public Int32 IseId => 500_000 + this.Index;
}
