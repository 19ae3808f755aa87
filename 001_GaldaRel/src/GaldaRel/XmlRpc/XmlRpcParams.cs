/*
 * Models the params element of an XML-RPC call for XmlSerializer and builds the parameter lists
 * for outgoing calls. Static factories fill the list in the positional order each method expects.
 * They use typed value objects so that each string is serialized as a string element.
 * ToSimpleParameters goes the other way, turning each received value back into a plain string or
 * int.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaRel.XmlRpc
{
    //http://xmlrpc.scripting.com/spec.html
    public class XmlRpcParams
    {
        /// <summary>
        /// Each list item is written as its own param element directly under this one, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("param")]
        public List<XmlRpcParam> Values { get; set; }

        public XmlRpcParams()
        {
            // Bound through XmlNamespaceDeclarations on Namespaces, this declares an empty prefix
            // mapped to urn:DefaultNamespace on the serialized element.
            Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
        }

        public ICollection<object> ToSimpleParameters()
        {
            var simpleParams = new List<object>();
            // Output keeps the parameter order. Values must not be null, or the loop throws.
            foreach (var param in Values)
            {
                var xmlParamValue = param.Value;
                if(xmlParamValue is XmlRpcStringParamValue stringValue)
                {
                    var simpleValue = stringValue.Value;
                    simpleParams.Add(simpleValue);
                }
                else if (xmlParamValue is XmlRpcIntegerParamValue intValue)
                {
                    var simpleValue = intValue.Value;
                    simpleParams.Add(simpleValue);
                }
                else
                {
                    // Only string and integer values are supported. Any other value type, or a
                    // param with no value, throws NotSupportedException.
                    throw new System.NotSupportedException();
                }
            }

            return simpleParams;
        }

		public static XmlRpcParams GetMetadata(string address, string metaData)
		{
			var result = new XmlRpcParams
			{
				Values = new List<XmlRpcParam>
				{
					new XmlRpcParam { Value = new XmlRpcStringParamValue(address) },
					new XmlRpcParam { Value = new XmlRpcStringParamValue(metaData) }
				}
			};

			return result;
		}

        /// <summary>
        /// The counter goes third, as an integer value after the two strings.
        /// </summary>
        public static XmlRpcParams ReportValueUsage(string channelAddress, string propertyName, int refCounter)
        {
			var result = new XmlRpcParams
			{
				Values = new List<XmlRpcParam>
				{
					new XmlRpcParam { Value = new XmlRpcStringParamValue(channelAddress) },
					new XmlRpcParam { Value = new XmlRpcStringParamValue(propertyName) },
					new XmlRpcParam { Value = new XmlRpcIntegerParamValue(refCounter) }
				}
			};

			return result;
		}

		/// <summary>
		/// The callback URL comes first and the interface name second.
		/// </summary>
		public static XmlRpcParams Init(string xmlRpcServerUrl, string interfaceName)
		{
			var result = new XmlRpcParams
			{
				Values = new List<XmlRpcParam>
				{
					new XmlRpcParam { Value = new XmlRpcStringParamValue(xmlRpcServerUrl) },
					new XmlRpcParam { Value = new XmlRpcStringParamValue(interfaceName) }
				}
			};

			return result;
		}

		/// <summary>
		/// Uses an empty list rather than null, so serialization and ToSimpleParameters both see
		/// zero parameters.
		/// </summary>
		public static XmlRpcParams ListMethods()
		{
			var result = new XmlRpcParams
			{
				Values = new List<XmlRpcParam>()
			};

			return result;
		}

		public static XmlRpcParams Ping(string callerId)
		{
			var result = new XmlRpcParams
			{
				Values = new List<XmlRpcParam>
				{
					new XmlRpcParam { Value = new XmlRpcStringParamValue(callerId) }
				}
			};

			return result;
		}

		[XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; }
    }

    /// <remarks>
    /// Use the corresponding class instead of <see cref="string"/>
    /// to make sure serialization will generate proper XML.
    /// </remarks>
    public class XmlRpcStringParamValue
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading XML.
        /// </summary>
        public XmlRpcStringParamValue()
        {
            Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
        }

        public XmlRpcStringParamValue(string value)
        {
            Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
            Value = value;
        }

        /// <summary>
        /// Serialized as a string child element, which is XML-RPC's typed form for a string value.
        /// </summary>
        [XmlElement("string")]
        public string Value { get; set; }

        /// <remarks>
        /// Required for serialization.
        /// </remarks>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; }
    }
}
