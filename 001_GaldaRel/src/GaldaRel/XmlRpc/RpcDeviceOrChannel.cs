/*
 * Maps one device or channel entry of the JSON device list onto typed properties through the
 * uppercase JsonProperty names, so the JSON keys must match these names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GaldaRel.XmlRpc
{
    public class RpcDeviceOrChannel
    {
        [JsonProperty("ADDRESS")]
        public string Address { get; set; }
         
        [JsonProperty("AES_ACTIVE")]
        public int AesActive { get; set; }
         

        [JsonProperty("FLAGS")]
        public int Flags { get; set; }
         
        [JsonProperty("VERSION")]
        public int Version { get; set; }
         
        [JsonProperty("TYPE")]
        public string DeviceOrChannelType { get; set; }
         
        [JsonProperty("PARENT")]
        public string Parent { get; set; }
         
        [JsonProperty("FIRMWARE")]
        public string Firmware { get; set; }
         
        [JsonProperty("CHILDREN")]
        public IEnumerable<string> Children { get; set; }
         
        [JsonProperty("PARAMSETS")]
        public IEnumerable<string> ParamSets { get; set; }
         
        [JsonProperty("PARENT_TYPE")]
        public string ParentType { get; set; }
         
        [JsonProperty("DIRECTION")]
        public int Direction { get; set; }
         
        [JsonProperty("INDEX")]
        public int Index { get; set; }
         
        [JsonProperty("LINK_SOURCE_ROLES")]
        public string LinkSourceRoles { get; set; }
         
        [JsonProperty("LINK_TARGET_ROLES")]
        public string LinkTargetRoles { get; set; }

        /// <summary>
        /// An address without a colon counts as a device and one with a colon as a channel, so
        /// ABC0001 is a device and ABC0001:1 is a channel.
        /// </summary>
        public bool IsDevice => !Address.Contains(":");
    }
}
