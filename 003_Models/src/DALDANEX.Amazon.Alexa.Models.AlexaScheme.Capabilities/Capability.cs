/*
 * Maps one capability onto its JSON object through Newtonsoft attributes. Optional members marked
 * NullValueHandling.Ignore are left out of the JSON when null. WithResources, WithSemantics and
 * ForInstance each set one property on the same instance and return it, so they chain after
 * creation.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Property;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities
{
    /// <summary>
    /// An element of the "capabilities" list of an Alexa Smart Home endpoint (discovery, payload version 3).
    /// </summary>
    public class Capability
    {
        /// <summary>
        /// The type, interface and version have no NullValueHandling, so a null value is written as
        /// JSON null instead of being left out.
        /// </summary>
        [JsonProperty("type")]
        public string CapabilityType { get; set; }

        [JsonProperty("interface")]
        public string CapabilityInterface { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Left out of the JSON while no instance is set through ForInstance.
        /// </summary>
        [JsonProperty("instance", NullValueHandling = NullValueHandling.Ignore)]
        public string CapabilityInstance { get; set; }

        [JsonProperty("capabilityResources", NullValueHandling = NullValueHandling.Ignore)]
        public CapabilityResources CapabilityResources { get; set; }

        /// <summary>
        /// Either this or the top-level ProactivelyReported is set by CapabilityFactory, never
        /// both.
        /// </summary>
        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public CapabilityProperties CapabilityProperties { get; set; }

        /// <summary>
        /// Set for interfaces without properties that still report proactively (e.g. Alexa.DoorbellEventSource).
        /// </summary>
        [JsonProperty("proactivelyReported", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ProactivelyReported { get; set; }

        /// <summary>
        /// Typed as an interface, so the concrete configuration class decides which JSON members
        /// appear.
        /// </summary>
        [JsonProperty("configuration", NullValueHandling = NullValueHandling.Ignore)]
        public IAlexaControllerConfiguration Configuration { get; set; }

        [JsonProperty("semantics", NullValueHandling = NullValueHandling.Ignore)]
        public AlexaSemantics Semantics { get; set; }

        /// <summary>
        /// Changes this instance rather than a copy, so every reference to it sees the new
        /// resources.
        /// </summary>
        public Capability WithResources(CapabilityResources resources)
        {
            CapabilityResources = resources;
            return this;
        }

        public Capability WithSemantics(AlexaSemantics semantics)
        {
            Semantics = semantics;
            return this;
        }

        public Capability ForInstance(string instance)
        {
            CapabilityInstance = instance;
            return this;
        }
    }
}
