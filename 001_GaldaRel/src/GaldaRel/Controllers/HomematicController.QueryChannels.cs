/*
 * Builds per-channel query information from Homematic devices. IdentifyQueryChannels walks each
 * device's channels that expose a datapoint for one operation function and are not ignored. It
 * collects them into a caller-owned dictionary keyed by channel ISE id and uses
 * GetQueryChannelFriendlyName to choose each entry's display name. Because the dictionary persists
 * between calls, calling it once per operation function merges a channel's query information into
 * a single entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using GaldaRel.Enums;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models.Channels;
using GaldaRel.Models.Controller;
using DALDANEX.SecureShell.Extensions;

namespace GaldaRel.Controllers
{
    public partial class HomematicController
    {
        private string GetQueryChannelFriendlyName(OperatableChannel queryChannel, IEnumerable<AlexaSmartHomeDevice> alexaDevices)
        {
            if (queryChannel == null)
            {
                return string.Empty;
            }
            
            // An id of 0 skips the lookup, so such channels keep their own name.
            if (queryChannel.ChannelIseId == 0)
            {
                return queryChannel.FriendlyName;
            }

            // The first discovered device with the same channel id wins, and its name replaces the
            // channel's own.
            AlexaSmartHomeDevice? channel = alexaDevices.FirstOrDefault(d => d.ChannelIseId == queryChannel.ChannelIseId);
            if (channel != null)
            {
                return channel.FriendlyName;
            }

            return queryChannel.FriendlyName;
        }

        private void IdentifyQueryChannels(List<AlexaSmartHomeDevice> discoveredDevices, IDictionary<int, HomematicQueryChannel> resultDictionary, Dictionary<int, AlexaSmartHomeDevice> devices, OperationDatapointNameEnum operationDatapointFunction, HomematicQueryChannelInformationEnum queryInformation)
        {
            foreach (KeyValuePair<int, AlexaSmartHomeDevice> entry in devices)
            {
                AlexaSmartHomeDevice device = entry.Value;

                // Get the channels which match the provided operation function
                var matchingChannels = device.OperatableChannels.Where(oc => oc.OperationDatapointIseIds.ContainsKey(operationDatapointFunction));
                IEnumerable<OperatableChannel> onOfChannels = matchingChannels.Where(o => !o.IgnoreChannel);
                foreach (OperatableChannel queryChannel in onOfChannels)
                {
                    int queryChannelIseId = queryChannel.ChannelIseId;

                    // Only the first sighting of a channel id creates an entry with names and
                    // rooms. Later sightings, in this call or earlier ones, reuse that entry. For
                    // example, channel 1234 matched for two functions ends up as one entry that
                    // has received both query informations.
                    bool addNew = !resultDictionary.ContainsKey(queryChannelIseId);
                    
                    HomematicQueryChannel result = (addNew) ? new HomematicQueryChannel()
                    {
                        IseId = queryChannelIseId,
                        Devicename = queryChannel.Device.Name,
                        Channelname = GetQueryChannelFriendlyName(queryChannel, discoveredDevices),
                        Rooms = queryChannel.Rooms ?? new List<string>()
                    }
                    : resultDictionary[queryChannelIseId];
                    result.AddQueryInformation(queryInformation);

                    if (addNew == true)
                    {
                        resultDictionary.Add(queryChannelIseId, result);
                    }
                }
            }
        }
    }
}
