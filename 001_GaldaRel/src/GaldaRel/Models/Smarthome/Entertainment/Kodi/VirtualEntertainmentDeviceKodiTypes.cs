/*
 * Newtonsoft.Json shapes for JSON-RPC responses that list channel groups and the channels in each
 * group. KodiGroupsAndChannels joins one groups response, whose result holds the channelgroups
 * array, with a list of channel responses, each holding a channels array. JsonProperty maps
 * lowercase JSON member names onto differently named properties.
 */
using Newtonsoft.Json;

namespace GaldaRel.Models.Smarthome.Entertainment.Kodi
{
    public class KodiChannelDetail
    {
        [JsonProperty("channel")]
        public string Name { get; set; }

        [JsonProperty("channelid")]
        public int Id { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }

    public class KodiChannelDetails
    {
        /// <summary>
        /// Filled from the channels array; the property is a list although its name is singular.
        /// </summary>
        [JsonProperty("channels")]
        public List<KodiChannelDetail> Channel { get; set; }
    }

    public class KodiChannelGroup
    {
        [JsonProperty("channelgroupid")]
        public int ChannelGroupId { get; set; }

        [JsonProperty("channeltype")]
        public string ChannelType { get; set; }

        [JsonProperty("label")]
        public string Name { get; set; }
    }

    public class KodiChannelGroups
    {
        [JsonProperty("channelgroups")]
        public List<KodiChannelGroup> ChannelGroups { get; set; }
    }

    public class KodiChannels
    {
        /// <summary>
        /// Wraps one channel response found under the group member.
        /// </summary>
        [JsonProperty("group")]
        public KodiChannelsGroupContent GroupContent { get; set; }
    }

    public class KodiChannelsGroupContent
    {
        /// <summary>
        /// The response's id member is read into GroupId.
        /// </summary>
        [JsonProperty("id")]
        public int GroupId { get; set; }

        [JsonProperty("jsonrpc")]
        public string JsonRpcVersion { get; set; }

        [JsonProperty("result")]
        public KodiChannelDetails Channels { get; set; }
    }

    public class KodiGroups
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("jsonrpc")]
        public string JsonRpcVersion { get; set; }

        [JsonProperty("result")]
        public KodiChannelGroups KodiChannelGroups { get; set; }
    }

    /// <summary>
    /// A channel name is reached as Channels[i].GroupContent.Channels.Channel[j].Name, and a group
    /// name as Groups.KodiChannelGroups.ChannelGroups[k].Name.
    /// </summary>
    public class KodiGroupsAndChannels
    {
        [JsonProperty("groups")]
        public KodiGroups Groups { get; set; }

        [JsonProperty("channels")]
        public List<KodiChannels> Channels { get; set; }
    }
}
