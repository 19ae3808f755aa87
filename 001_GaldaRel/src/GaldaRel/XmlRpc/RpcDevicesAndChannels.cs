/*
 * Keeps the devices and channels from RPC device descriptions in two maps keyed by address, and
 * sends each incoming item to one map by its IsDevice flag. Only devices are given the interface
 * type. Callers add items through either overload, read the values as new lists, and reset both
 * maps with CleanupDevicesAndChannels.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaRel.NetConfig;

namespace GaldaRel.XmlRpc
{
	public class RpcDevicesAndChannels
	{
		private Dictionary<string, RpcDevice> RpcDevices { get; set; } = new Dictionary<string, RpcDevice>();
		private Dictionary<string, RpcChannel> RpcChannels { get; set; } = new Dictionary<string, RpcChannel>();

		public void CleanupDevicesAndChannels()
		{
			// Assigns fresh maps. Lists handed out earlier were built by ToList, so they keep
			// their items.
			RpcDevices = new Dictionary<string, RpcDevice>();
			RpcChannels = new Dictionary<string, RpcChannel>();
		}

		public List<RpcDevice> GetDevices()
			=> RpcDevices.Select(rpcd => rpcd.Value).ToList();

		public List<RpcChannel> GetChannels()
			=> RpcChannels.Select(rpcc => rpcc.Value).ToList();

		public void AddDeviceOrChannel(RpcDeviceOrChannel deviceOrChannel, BidCosInterface interfaceType)
		{
			if (deviceOrChannel.IsDevice)
			{
				var device = new RpcDevice(deviceOrChannel, interfaceType);
				// Dictionary.Add throws ArgumentException when the same address is added twice,
				// and the same holds for channels below.
				RpcDevices.Add(device.DeviceAddress, device);
			}
			else
			{
				var channel = new RpcChannel(deviceOrChannel);
				RpcChannels.Add(channel.ChannelAddress, channel);
			}
		}

		public void AddDeviceOrChannel(RpcStructProperties structProperties, BidCosInterface interfaceType)
		{
			if (structProperties.IsDevice)
			{
				var device = new RpcDevice(structProperties, interfaceType);
				RpcDevices.Add(device.DeviceAddress, device);
			}
			else
			{
				var channel = new RpcChannel(structProperties);
				RpcChannels.Add(channel.ChannelAddress, channel);
			}
		}
	}
}
