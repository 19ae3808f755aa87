/*
 * One XML-RPC param: Value serializes as a value element, and XmlInclude lets the serializer
 * accept string or integer value objects there.
 */
using System.Xml;
using System.Xml.Serialization;

namespace GaldaRel.XmlRpc
{
	[XmlInclude(typeof(XmlRpcStringParamValue))]
	[XmlInclude(typeof(XmlRpcIntegerParamValue))]
	public class XmlRpcParam
	{
		[XmlNamespaceDeclarations]
		public XmlSerializerNamespaces Namespaces { get; }

		[XmlElement("value")]
		public object Value { get; set; }

		public XmlRpcParam()
		{
			Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
		}
	}
}
