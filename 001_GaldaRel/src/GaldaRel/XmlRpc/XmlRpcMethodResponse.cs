/*
 * Serializer shape of an XML-RPC methodResponse, made only of its params element.
 */
using System.Xml.Serialization;

namespace GaldaRel.XmlRpc
{
	[XmlRoot("methodResponse")]
	public class XmlRpcMethodResponse
	{
		[XmlElement("params")]
		public XmlRpcParams Parameters { get; set; }
	}
}
