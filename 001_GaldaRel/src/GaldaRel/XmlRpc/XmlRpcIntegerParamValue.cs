/*
 * XML-RPC integer value that serializes its number inside an i4 element. Both constructors declare
 * urn:DefaultNamespace with an empty prefix, and the parameterless one leaves Value at 0.
 */
using System.Xml;
using System.Xml.Serialization;

namespace GaldaRel.XmlRpc
{
	public class XmlRpcIntegerParamValue
	{
		[XmlNamespaceDeclarations]
		public XmlSerializerNamespaces Namespaces { get; }

		[XmlElement("i4")]
		public int Value { get; set; }

		public XmlRpcIntegerParamValue()
		{
			Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
		}

		public XmlRpcIntegerParamValue(int value)
		{
			Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });

			Value = value;
		}
	}
}
