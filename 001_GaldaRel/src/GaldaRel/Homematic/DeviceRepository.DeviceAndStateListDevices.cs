/*
 * Builds the repository's devices, channels and datapoints from the Hue light configuration, the
 * device list and the state list, then corrects the type of some virtual heater devices. Hue
 * lights and device-list entries each become a Device with channels, registered in
 * _devicesByIseId, _devices and _channelsByIseId. State-list processing only enriches devices
 * already in _devicesByIseId, adding missing channels and every datapoint, so it depends on the
 * device-creating methods having filled those maps. Every channel goes through the same
 * configuration checks: ignore patterns, per-channel custom options that can rename or deactivate
 * it, and custom command sequences. A duplicate device, channel or datapoint ise_id throws an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlexaNetLibrary.Entities.Base;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Enums;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.PhilipsHue;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using HConnectNetCoreLibrary.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository : IDeviceRepository
    {
		/// <summary>
		/// Creates one device with exactly one channel per configured Hue light; device and channel
		/// share the light's ise_id.
		/// </summary>
		private void CreateHueLightDevices()
        {
            foreach (var hueLight in HueConfiguration.Lights)
            {
                // The same number keys both _devicesByIseId and _channelsByIseId, so it must be
                // free in both maps.
                var iseId = hueLight.IseId;
				if (_devicesByIseId.ContainsKey(iseId))
				{
					throw new Exception($"Multiple devices with the same ise_id ({iseId}) detected. Cannot add device.");
				}

				// The Device instance comes from the service provider and is then bound to this
				// repository through OfRepository before its fields are filled.
				var dev = ServiceProvider.GetRequiredService<Device>().OfRepository(this);
                dev.IseId = iseId;
				dev.Address = hueLight.UniqueId;
				dev.Name = hueLight.Name;
				dev.Channels = new List<Channel>();
				// A component type that GetEnumValue cannot map falls back to
				// DeviceTypeEnum.Invalid.
				dev.DeviceType = hueLight.ComponentType.GetEnumValue(DeviceTypeEnum.Invalid, dev);
                dev.Interface = DeviceInterfaceEnum.HueVirtualDevices;
				_devicesByIseId.Add(iseId, dev);
				_devices.Add(dev);

				// Captured before the custom option may overwrite hueLight.Name, so the channel's
				// Originalname keeps the configured light name while Name can carry the custom
				// one.
				var originalName = hueLight.Name;

				var channelName = hueLight.Name;
				var channelId = iseId;
				var ignoreChannel = false;
                // Only the first option whose IseId equals this channel is used, and its
                // CustomChannelName replaces the light name just for the ignore-pattern test
                // below.
                var customChannelOption = ClientConfiguration.ConfigurationCustomChannelOptions.Where(cco => cco.IseId.HasValue && cco.IseId.Value == channelId).FirstOrDefault();
				var realChannelName = customChannelOption == null ? channelName : customChannelOption.CustomChannelName; 
				if (ClientConfiguration.IgnoreChannelPatterns.Contains(realChannelName))
				{
					IgnoredDeviceChannels.Add(dev, channelName, IgnoredDeviceChannelReason.IgnoredByConfiguredPattern);
					ignoreChannel = true;
				}

                // An option matches when its IseId equals the channel and its ChannelName is empty
                // or equal (case-sensitive), or when it has no IseId and its ChannelName equals
                // the channel name ignoring case. SingleOrDefault throws if two options match,
                // e.g. one with IseId 1234 and empty ChannelName plus one without IseId named
                // "kitchen", for channel 1234 named "Kitchen".
                var manuallyDeactivatedChannel = ClientConfiguration.ConfigurationCustomChannelOptions.SingleOrDefault(cco => (cco.IseId.HasValue && (cco.IseId.Value == channelId && (string.IsNullOrEmpty(cco.ChannelName) || cco.ChannelName.Equals(channelName))))
							                                                      || (!cco.IseId.HasValue && cco.ChannelName.Equals(channelName, StringComparison.OrdinalIgnoreCase)));
                // ManuallyDeactivated reflects only the custom option, whereas ignoreChannel
                // combines the pattern result with the option.
                bool manuallyDeactivated = manuallyDeactivatedChannel?.IgnoreChannel ?? false;
                if (manuallyDeactivatedChannel != null)
                {
                    ignoreChannel = ignoreChannel || manuallyDeactivatedChannel.IgnoreChannel;
                    if (!string.IsNullOrEmpty(manuallyDeactivatedChannel.CustomChannelName))
                    {
                        // Assigns to the Hue configuration entry itself, so the custom name
                        // reaches both the command-sequence lookup and the channel's Name.
                        hueLight.Name = manuallyDeactivatedChannel.CustomChannelName; 
                    }
                }

				// Looked up by the possibly renamed name.
				var customSequences = ClientConfiguration.GetCustomCommandSequences(hueLight.Name).ToList();

				if (_channelsByIseId.ContainsKey(channelId))
				{
					throw new Exception($"Multiple channels with the same ise_id ({channelId}) detected. Cannot add channel.");
				}

				// Hue channels get fixed values (ParentDevice 0, GroupPartner -1, Type
				// HueChannel). Rooms and Trades collect the names of rooms and functions whose
				// channel lists contain this ise_id, compared as a string.
				var chn = new Channel(dev)
				{
					Address = hueLight.UniqueId,
					IseId = iseId,
					Name = hueLight.Name,
					Originalname = originalName,
					ReadyConfig = true,
					AesAvailable = false,
					GroupPartner = -1,
					Index = hueLight.Index,
					Operate = true,
					ParentDevice = 0,
					Visible = true,
					Datapoints = new List<Datapoint>(),
					CustomCommandSequences = customSequences,
					Rooms = this.Roomlist.Rooms.Where(r => r.Channels.Any(rc => rc.IseId == channelId.ToString())).Select(r => r.Name).ToList(),
					Trades = this.Functionlist.Functions.Where(t => t.Channels.Any(tc => tc.IseId == channelId.ToString())).Select(t => t.Name).ToList(),
					IgnoreChannel = ignoreChannel,
					ManuallyDeactivated = manuallyDeactivated,
					Direction = DeviceChannelDirectionEnum.Unknown,
					Type = DeviceChannelTypeEnum.HueChannel,
					TransmissionMode = DeviceChannelTransmissionModeEnum.Default
				};
				_channelsByIseId.Add(channelId, chn);
				dev.Channels.Add(chn);
			}
        }

		/// <summary>
		/// Delegates to CreateHueLightDevices; lights are the only Hue source handled here.
		/// </summary>
		private void CreateHueDevices()
		{
			CreateHueLightDevices();
		}

		/// <summary>
		/// Device-list entries with an empty IseId or Name are skipped without error, and so are
		/// channels with an empty Name or IseId; non-numeric ids make Convert.ToInt32 throw.
		/// </summary>
		private void CreateDevicelistDevices()
        {	
			foreach (var dl_dev in Devicelist.Devices)
			{
				if (!string.IsNullOrEmpty(dl_dev.IseId) && !string.IsNullOrEmpty(dl_dev.Name))
				{
					int iseId = Convert.ToInt32(dl_dev.IseId);
					if (_devicesByIseId.ContainsKey(iseId))
					{
						throw new Exception($"Multiple devices with the same ise_id ({iseId}) detected. Cannot add device.");
					}

					var dev = ServiceProvider.GetRequiredService<Device>().OfRepository(this);
					dev.IseId = iseId;
					dev.Address = dl_dev.Address;
					dev.Name = dl_dev.Name;
					dev.Channels = new List<Channel>();
					// Unmappable device type and interface strings fall back to their Invalid
					// values.
					dev.DeviceType = dl_dev.DeviceType.GetEnumValue(DeviceTypeEnum.Invalid, dev);
					dev.Interface = dl_dev.Interface.GetEnumValue(DeviceInterfaceEnum.Invalid, dev);
					_devicesByIseId.Add(iseId, dev);
					_devices.Add(dev);

					foreach (var dl_chn in dl_dev.Channels)
					{
						if (!string.IsNullOrEmpty(dl_chn.Name) && !string.IsNullOrEmpty(dl_chn.IseId))
						{
							// Kept before the custom option may rename dl_chn.Name, so
							// Originalname stays the device-list name.
							var originalName = dl_chn.Name;
							var channelName = dl_chn.Name;
							var channelId = Convert.ToInt32(dl_chn.IseId);
							var ignoreChannel = false;
                            var customChannelOption = ClientConfiguration.ConfigurationCustomChannelOptions.Where(cco => cco.IseId.HasValue && cco.IseId.Value == channelId).FirstOrDefault();
                            var realChannelName = customChannelOption == null ? channelName : customChannelOption.CustomChannelName;
                    
							if (ClientConfiguration.IgnoreChannelPatterns.Contains(realChannelName))
							{
								IgnoredDeviceChannels.Add(dev, channelName, IgnoredDeviceChannelReason.IgnoredByConfiguredPattern);
								ignoreChannel = true;
							}

                            var manuallyDeactivatedChannel = ClientConfiguration.ConfigurationCustomChannelOptions.SingleOrDefault(cco => (cco.IseId.HasValue && (cco.IseId.Value == channelId && (string.IsNullOrEmpty(cco.ChannelName) || cco.ChannelName.Equals(channelName))))
																										  || (!cco.IseId.HasValue && cco.ChannelName.Equals(channelName, StringComparison.OrdinalIgnoreCase)));
                            bool manuallyDeactivated = manuallyDeactivatedChannel?.IgnoreChannel ?? false;
                            if (manuallyDeactivatedChannel != null)
                            {
                                ignoreChannel = ignoreChannel || manuallyDeactivatedChannel.IgnoreChannel;
                                if (!string.IsNullOrEmpty(manuallyDeactivatedChannel.CustomChannelName))
                                {
                                    // The renamed dl_chn.Name is what GetCustomCommandSequences
                                    // receives below.
                                    dl_chn.Name = manuallyDeactivatedChannel.CustomChannelName;
                                }
                            }

							var customSequences = ClientConfiguration.GetCustomCommandSequences(dl_chn.Name).ToList();

							if (_channelsByIseId.ContainsKey(channelId))
							{
								throw new Exception($"Multiple channels with the same ise_id ({channelId}) detected. Cannot add channel.");
							}

							// bool.Parse throws on null or text other than true/false in any
							// casing, so ReadyConfig, AesAvailable, Operate and Visible must be
							// present here, unlike the state-list path; an empty GroupPartner
							// becomes -1.
							var chn = new Channel(dev)
							{
								Address = dl_chn.Address,
								IseId = channelId,
								Name = dl_chn.Propername,
								Originalname = originalName,
								ReadyConfig = bool.Parse(dl_chn.ReadyConfig),
								AesAvailable = bool.Parse(dl_chn.AesAvailable),
								GroupPartner = String.IsNullOrEmpty(dl_chn.GroupPartner) ? -1 : Convert.ToInt32(dl_chn.GroupPartner),
								Index = Convert.ToInt32(dl_chn.Index),
								Operate = bool.Parse(dl_chn.Operate),
								ParentDevice = Convert.ToInt32(dl_chn.ParentDevice),
								Visible = bool.Parse(dl_chn.Visible),
								Datapoints = new List<Datapoint>(),
								CustomCommandSequences = customSequences,
								Rooms = this.Roomlist.Rooms.Where(r => r.Channels.Any(rc => rc.IseId == channelId.ToString())).Select(r => r.Name).ToList(),
								Trades = this.Functionlist.Functions.Where(t => t.Channels.Any(tc => tc.IseId == channelId.ToString())).Select(t => t.Name).ToList(),
								IgnoreChannel = ignoreChannel,
								ManuallyDeactivated = manuallyDeactivated
							};
							// Set after construction because GetEnumValue is given the channel
							// instance; unknown strings become the Invalid values.
							chn.Direction = dl_chn.Direction.GetEnumValue(DeviceChannelDirectionEnum.Invalid, chn);
							chn.Type = dl_chn.Type.GetEnumValue(DeviceChannelTypeEnum.TypeInvalid, chn);
							chn.TransmissionMode = dl_chn.TransmissionMode.GetEnumValue(DeviceChannelTransmissionModeEnum.Invalid, chn);
							_channelsByIseId.Add(channelId, chn);
							dev.Channels.Add(chn);
						}
					}
				}
			}
		}

		/// <summary>
		/// Hands the whole state list to IDatapointStateManager under ClientConfiguration.Username,
		/// then walks its devices; a state device whose ise_id is not already in _devicesByIseId is
		/// skipped together with its channels and datapoints.
		/// </summary>
		private void CreateStatelistDevices()
        {
			var datapointStateManager = ServiceProvider.GetRequiredService<IDatapointStateManager>();
			datapointStateManager.AddStates(ClientConfiguration.Username, Statelist);

			foreach (var state_dev in Statelist.Devices)
			{
				int iseId = Convert.ToInt32(state_dev.IseId);
				if (_devicesByIseId.ContainsKey(iseId))
				{
					var dev = _devicesByIseId[iseId];
					// Each flag is true only when the text is non-empty and GetBoolValue yields
					// true; missing text means false.
					dev.ConfigurationPending = (!String.IsNullOrEmpty(state_dev.ConfigurationPending) && state_dev.ConfigurationPending.GetBoolValue(false));
					dev.StickyUnreachable = (!String.IsNullOrEmpty(state_dev.StickyUnreachable) && state_dev.StickyUnreachable.GetBoolValue(false));
					dev.Unreachable = (!String.IsNullOrEmpty(state_dev.Unreachable) && state_dev.Unreachable.GetBoolValue(false));
					foreach (var state_chn in state_dev.Channels)
					{
						{
							var channelName = state_chn.Name;
							var channelId = Convert.ToInt32(state_chn.IseId);
                            var ignoreChannel = false;
                            var customChannelOption = ClientConfiguration.ConfigurationCustomChannelOptions.Where(cco => cco.IseId.HasValue && cco.IseId.Value == channelId).FirstOrDefault();
                            var realChannelName = customChannelOption == null ? channelName : customChannelOption.CustomChannelName;

                            if (ClientConfiguration.IgnoreChannelPatterns.Contains(realChannelName))
							{
								IgnoredDeviceChannels.Add(dev, channelName, IgnoredDeviceChannelReason.IgnoredByConfiguredPattern);
								ignoreChannel = true;
							}

							bool overwrittenIgnoreChannel = false;
							bool manuallyDeactivated = false;

							// Custom options are consulted only when no ignore pattern matched, so
							// a new channel's IgnoreChannel comes from the option alone.
							if (!ignoreChannel)
							{
								var manuallyDeactivatedChannel = ClientConfiguration.ConfigurationCustomChannelOptions.SingleOrDefault(cco => (cco.IseId.HasValue && (cco.IseId.Value == channelId && (string.IsNullOrEmpty(cco.ChannelName) || cco.ChannelName.Equals(channelName))))
																											  || (!cco.IseId.HasValue && cco.ChannelName.Equals(channelName, StringComparison.OrdinalIgnoreCase)));
								manuallyDeactivated = manuallyDeactivatedChannel?.IgnoreChannel ?? false;
								if (manuallyDeactivatedChannel != null)
								{
									overwrittenIgnoreChannel = manuallyDeactivatedChannel.IgnoreChannel;
									if (!string.IsNullOrEmpty(manuallyDeactivatedChannel.CustomChannelName))
									{
										state_chn.Name = manuallyDeactivatedChannel.CustomChannelName;
									}
								}
							}

							// This overload takes the state channel object rather than a name.
							var customSequences = ClientConfiguration.GetCustomCommandSequences(state_chn).ToList();

							Channel datapointChn;
							// An existing channel from the Hue or device-list pass is reused as
							// is; the ignore flags and sequences computed above apply only to a
							// newly created channel, and the existing one only receives
							// datapoints.
							if (!_channelsByIseId.ContainsKey(channelId))
							{
								Channel chn = new Channel(dev)
								{
									IseId = channelId,
									Name = state_chn.Propername,
									Originalname = state_chn.Name,
									Operate = (!String.IsNullOrEmpty(state_chn.Operate)) && bool.Parse(state_chn.Operate),
									Visible = (!String.IsNullOrEmpty(state_chn.Visible)) && bool.Parse(state_chn.Visible),
									Datapoints = new List<Datapoint>(),
									CustomCommandSequences = customSequences,
									Rooms = this.Roomlist.Rooms.Where(r => r.Channels.Any(rc => rc.IseId == channelId.ToString())).Select(r => r.Name).ToList(),
									Trades = this.Functionlist.Functions.Where(t => t.Channels.Any(tc => tc.IseId == channelId.ToString())).Select(t => t.Name).ToList(),
									IgnoreChannel = overwrittenIgnoreChannel,
									ManuallyDeactivated = manuallyDeactivated
								};

								// Only allow channels not ignored by pattern and channels with low battery
								if (!ignoreChannel || state_chn.Datapoints.Any(dp => dp.Type.Equals("LOWBAT", StringComparison.OrdinalIgnoreCase)))
								{
									// A pattern-ignored channel with a LOWBAT datapoint is
									// registered with IgnoreChannel false, because
									// overwrittenIgnoreChannel stays false when the options are
									// skipped.
									_channelsByIseId.Add(channelId, chn);
									dev.Channels.Add(chn);
								}

								// Even an unregistered channel still collects datapoints below,
								// and those datapoints are registered in _datapointsByIseId.
								datapointChn = chn;
							}
							else
							{
								datapointChn = _channelsByIseId[channelId];
							}

							foreach (var state_dtp in state_chn.Datapoints)
							{
								// Datapoint ise_ids must be unique across all state devices; a
								// repeat throws.
								var datapointId = Convert.ToInt32(state_dtp.IseId);
								if (_datapointsByIseId.ContainsKey(datapointId))
								{
									throw new Exception($"Multiple datapoints with the same ise_id ({datapointId}) detected. Cannot add datapoint.");
								}

								// Convert.ToInt32 turns a null Operations or Timestamp string into
								// 0 but throws on empty or non-numeric text.
								Datapoint dtp = new Datapoint(datapointChn)
								{
									Name = state_dtp.Name,
									IseId = datapointId,
									Value = state_dtp.Value,
									Operations = Convert.ToInt32(state_dtp.Operations),
									Timestamp = Convert.ToInt32(state_dtp.Timestamp),
									ValueUnit = state_dtp.ValueUnit
								};
								// Assigned after construction because GetEnumValue receives the
								// datapoint; unknown strings become Invalid.
								dtp.Type = state_dtp.Type.GetEnumValue(DeviceChannelDatapointType.Invalid, dtp);
								dtp.ValueType = state_dtp.ValueType.GetEnumValue(DeviceChannelDatapointValueTypeEnum.Invalid, dtp);

								_datapointsByIseId.Add(datapointId, dtp);
								datapointChn.Datapoints.Add(dtp);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Relies on channel Type values that were set when channels were created. Example: a
		/// device with Interface VirtualDevices, DeviceType Invalid and one ClimateControl channel
		/// becomes HM_CC_RT_DN.
		/// </summary>
		private void UpdateDeviceTypeForVirtualHeaterDevices()
		{
			//Virtual Heater devices may be wrongly configured, 
			//so that they are designated as Devicetype VirtualDevices thus not possible to be controlled as HM_CC_RT_DN devices.
			//Since the channel type is clearly HM_CC_RT_DN, this error is corrected manually.
			var virtHeaterDevices = _devices.Where(dev => dev.Interface == DeviceInterfaceEnum.VirtualDevices
														 && (dev.DeviceType == DeviceTypeEnum.Invalid || dev.DeviceType == DeviceTypeEnum.VirtualDevices)
														 && dev.Channels.Any(ch => ch.Type == DeviceChannelTypeEnum.ClimateControl));

			// Only DeviceType changes; interface and channels stay as they are.
			foreach (var wrongVirtHeaterDev in virtHeaterDevices)
			{
				//Set as Homematic heater device
				wrongVirtHeaterDev.DeviceType = DeviceTypeEnum.HM_CC_RT_DN;
			}
		}
	}
}
