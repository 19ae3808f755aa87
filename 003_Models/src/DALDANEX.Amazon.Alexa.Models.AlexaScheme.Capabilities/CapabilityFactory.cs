/*
 * Creates Capability objects with type "AlexaInterface" and interface version "3". The main
 * Capability overload decides between a "properties" object and a top-level proactivelyReported
 * flag; the other overloads fill in defaults and forward to it. DefaultCapabilities starts a list
 * with the base "Alexa" interface, and Include appends further capabilities to that same list.
 */
using System.Collections.Generic;
using System.Linq;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Property;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities
{
    public static class CapabilityFactory
    {
        /// <summary>
        /// Written as the "type" of every capability created here.
        /// </summary>
        private const string AlexaInterfaceType = "AlexaInterface";
        /// <summary>
        /// The version string used for every interface, the base "Alexa" one included.
        /// </summary>
        private const string InterfaceVersion = "3";

        /// <summary>
        /// The capabilities every endpoint has: the base interface "Alexa".
        /// </summary>
        public static List<Capability> DefaultCapabilities()
        {
            // A new list is built on each call, so lists grown with Include are not shared between
            // callers.
            return new List<Capability>
            {
                new Capability
                {
                    CapabilityType = AlexaInterfaceType,
                    CapabilityInterface = "Alexa",
                    Version = InterfaceVersion
                }
            };
        }

        /// <summary>
        /// Adds the capabilities to the list and returns the list.
        /// </summary>
        public static List<Capability> Include(this List<Capability> capabilities, params Capability[] additionalCapabilities)
        {
            // Changes the passed list and returns that same list.
            capabilities.AddRange(additionalCapabilities);
            return capabilities;
        }

        /// <summary>
        /// Creates the capability of an interface. Without property names, only proactivelyReported is given (event sources).
        /// </summary>
        public static Capability Capability(AlexaSmartHomeInterface alexaSmartHomeInterface, IAlexaControllerConfiguration configuration = null,
            bool supportsProactivelyReported = true, bool retrievable = true, params AlexaInterfaceCapabilityName[] properties)
        {
            // With property names such as powerState and brightness, this gives
            // properties.supported [{"name":"powerState"},{"name":"brightness"}] with the given
            // proactivelyReported and retrievable flags; the top-level flag stays null and is left
            // out of the JSON. With no names, properties is null and left out, the top-level
            // proactivelyReported takes supportsProactivelyReported, and retrievable is unused.
            return new Capability
            {
                CapabilityType = AlexaInterfaceType,
                CapabilityInterface = alexaSmartHomeInterface.AlexaApiValue(),
                Version = InterfaceVersion,
                CapabilityProperties = properties.Any()
                    ? new CapabilityProperties
                    {
                        Supported = properties.Select(p => new CapabilitySupportedProperty { Name = p.AlexaApiValue() }).ToList(),
                        ProactivelyReported = supportsProactivelyReported,
                        Retrievable = retrievable
                    }
                    : null,
                ProactivelyReported = properties.Any() ? null : supportsProactivelyReported,
                Configuration = configuration
            };
        }

        /// <summary>
        /// The first name is prepended, so (x, brightness, powerState) lists brightness before
        /// powerState. At least one property is always present, so this overload never gives the
        /// event-source form.
        /// </summary>
        public static Capability Capability(AlexaSmartHomeInterface alexaSmartHomeInterface, AlexaInterfaceCapabilityName capabilityNames,
            params AlexaInterfaceCapabilityName[] additionalCapabilityNames)
        {
            return Capability(alexaSmartHomeInterface, null, true, true, additionalCapabilityNames.Prepend(capabilityNames).ToArray());
        }

        /// <summary>
        /// An empty sequence gives the event-source form, with a top-level proactivelyReported of
        /// true.
        /// </summary>
        public static Capability Capability(AlexaSmartHomeInterface alexaSmartHomeInterface, IEnumerable<AlexaInterfaceCapabilityName> capabilities)
        {
            return Capability(alexaSmartHomeInterface, null, true, true, capabilities.ToArray());
        }

        /// <summary>
        /// A null isEnabled becomes true before it is passed on as supportsProactivelyReported.
        /// </summary>
        public static Capability Capability(AlexaSmartHomeInterface alexaSmartHomeInterface, IAlexaControllerConfiguration configuration,
            bool? isEnabled, bool retrievable, params AlexaInterfaceCapabilityName[] capabilities)
        {
            return Capability(alexaSmartHomeInterface, configuration, isEnabled ?? true, retrievable, capabilities);
        }
    }
}
