/*
 * XML shape for a state response: a <state> root whose <datapoint> elements give ise_id and value
 * attributes, read into Values. ValueType and RealIseId are XmlIgnore, so deserialized entries
 * keep their defaults.
 */
using System.Xml.Serialization;

namespace GaldaRel.Models
{
    [XmlRoot(ElementName = "state")]
    public class ValueStateResponse
    {
        [XmlElement(ElementName = "datapoint")]
        public List<ValueStateResponseValues> Values { get; set; }
    }

    public class ValueStateResponseValues
    {
        [XmlAttribute(AttributeName = "ise_id")]
        public string IseId { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }

        [XmlIgnore]
        public StateValueType ValueType { get; set; }

        [XmlIgnore]
        public string RealIseId { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, which the three-argument
        /// constructor would otherwise suppress.
        /// </summary>
        public ValueStateResponseValues()
        {
        }

        public ValueStateResponseValues(string iseId, string valueType, string value)
        {
            // Matching is case-insensitive, and valueType must not be null. For example, "BOOL"
            // becomes Boolean, "6" becomes Double, and unlisted text such as "7" falls to String.
            switch (valueType.ToLower())
            {
                case "string": ValueType = StateValueType.String; break;
                case "bool":
                case "boolean":
                case "2": ValueType = StateValueType.Boolean; break;
                case "integer":
                case "int":
                case "1": ValueType = StateValueType.Integer; break;
                case "double":
                case "4":
                case "6": ValueType = StateValueType.Double; break;
                case "datetime": ValueType = StateValueType.DateTime; break;
                case "16":
                case "20":
                case "8": ValueType = StateValueType.String; break;
                default: ValueType = StateValueType.String; break;
            }

            IseId = iseId;
            Value = value;
        }
    }
}
