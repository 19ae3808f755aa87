/*
 * Collects the members of one XML-RPC struct and decides, as they arrive, whether it describes a
 * device or a channel. The first device-only or channel-only name fixes IsDevice. A later name
 * from the other side is resolved through the stored ADDRESS, so call order matters. RpcDevice and
 * RpcChannel read these flags before parsing StructProperties.
 */
namespace GaldaRel.NetConfig
{
    using System.Collections.Generic;

    public class RpcStructProperties
    {
        public bool TypeIdentified { get; private set; }

        public bool IsDevice { get; private set; }

        /// <summary>
        /// Returns false, leaving the property unstored, only when a name contradicts the current
        /// type and no ADDRESS has been stored yet. Otherwise the value is added. A repeated name
        /// makes Dictionary.Add throw.
        /// </summary>
        public bool AddProperty(string propertyName, object propertyValue)
        {
            var deviceProperty = false;
            var channelProperty = false;
            switch (propertyName)
            {
                case "INDEX":
                case "PARENT_TYPE":
                case "LINK_SOURCE_ROLES":
                case "LINK_TARGET_ROLES":
                    channelProperty = true;
                    break;

                case "CHILDREN":
                    deviceProperty = true;
                    break;

                case "RF_ADDRESS":
                    deviceProperty = true;
                    break;

                case "FIRMWARE":
                    deviceProperty = true;
                    break;

                case "AVAILABLE_FIRMWARE":
                    deviceProperty = true;
                    break;

                case "UPDATABLE":
                    deviceProperty = true;
                    break;

                case "DIRECTION":
                    channelProperty = true;
                    break;

                case "GROUP":
                    channelProperty = true;
                    break;

                case "TEAM":
                    channelProperty = true;
                    break;

                case "TEAM_TAG":
                    channelProperty = true;
                    break;

                case "TEAM_CHANNELS":
                    channelProperty = true;
                    break;

                case "RX_MODE":
                    deviceProperty = true;
                    break;

                case "FIRMWARE_UPDATE_STATE":
                    deviceProperty = true;
                    break;

                case "ADDRESS":
                case "ROAMING":
                case "VERSION":
                case "SUBTYPE":
                    {
                        break;
                    }
            }

            if ((deviceProperty || channelProperty) && this.TypeIdentified)
            {
                if ((deviceProperty && !this.IsDevice) || (channelProperty && this.IsDevice))
                {
                    if (this.StructProperties.ContainsKey("ADDRESS"))
                    {
                        var address = (string)this.StructProperties["ADDRESS"];
                        // A colon marks a channel address: for example, "ABC0001234:1" is a
                        // channel and "ABC0001234" is a device. The conflicting property is stored
                        // afterwards whichever way this decides.
                        var isChannel = address.Contains(":");
                        this.IsDevice = !isChannel;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if ((deviceProperty || channelProperty) && !this.TypeIdentified)
            {
                // Only the first classifying name reaches here. Neutral names such as ADDRESS or
                // VERSION leave TypeIdentified false.
                this.IsDevice = deviceProperty;
                this.TypeIdentified = true;
            }

            this.StructProperties.Add(propertyName, propertyValue);
            return true;
        }

        public Dictionary<string, object> StructProperties { get; } = new Dictionary<string, object>();
    }
}
