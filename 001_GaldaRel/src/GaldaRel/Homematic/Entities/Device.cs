/*
 * Turns one device and its channels into the AlexaSmartHomeDevice entries built for it, deciding
 * which spoken names each usable channel gets and whether each entry is exposed. OfRepository must
 * be called first, because the repository supplies the room list, client configuration and logger
 * used later. GetAlexaCompatibleDevices checks the property info derived from DeviceType and asks
 * its property attribute for the operatable channels. Each channel then passes through
 * CreateCompatibleDevices and CreateDefaultSmartHomeDevices, which pick the room-thermostat or
 * name-reversal naming path and create one entry per resulting name, plus an optional boost entry.
 * The property info is cached in _propertyInfo and dropped whenever DeviceType changes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using AlexaNetLibrary.Entities.Base;

using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Configuration;
using GaldaRel.NetConfig;

using HConnectNetCoreLibrary.Extensions;

using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

#endregion

namespace GaldaRel.Homematic.Entities
{
    /// <summary>
    /// A new AlexaSmartHomeDevice is resolved from the injected IServiceProvider for every
    /// generated entry, so each created device is a separate object.
    /// </summary>
    [AutoRegisterTransient]
    public class Device : InvalidateableObjectBase
    {
        #region Private Fields
        /// <summary>
        /// Cache for DeviceType.GetHomematicPropertyInfo(). Null means it has not been looked up
        /// yet, or the lookup returned null; in the second case the lookup is repeated on every
        /// read.
        /// </summary>
        private DevicePropertyInfo _propertyInfo;
        private DeviceTypeEnum _deviceType;
        #endregion

        #region Properties

        #region De/Serialized Properties

        public string Name { get; set; }
        public string Address { get; set; }
        public int IseId { get; set; }
        public DeviceInterfaceEnum Interface { get; set; }
        /// <summary>
        /// The setter clears the cache so that the next DevicePropertyInfo read looks up the info
        /// for the new type instead of returning info for the old one.
        /// </summary>
        public DeviceTypeEnum DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
                _propertyInfo = null;
            }
        }
        /// <summary>
        /// Read when building entries: every generated device, boost entries included, gets
        /// IsReachable set to the negation of this flag.
        /// </summary>
        public bool Unreachable { get; set; }
        public bool StickyUnreachable { get; set; }
        public bool ConfigurationPending { get; set; }

        #endregion

        #region Not Serialized Properties

        /// <summary>
        /// Set only through OfRepository. OperatableChannels and the real-room-name lookup
        /// dereference it, so they need OfRepository to have run first.
        /// </summary>
        [JsonIgnore]
        private IDeviceRepository Repository { get; set; }
        /// <summary>
        /// Every entry in this list is added to the ignore list when the device is rejected.
        /// OperatableChannels selects from it by IseId.
        /// </summary>
        [JsonIgnore]
        public List<Channel> Channels { get; set; }
        /// <summary>
        /// Fills the cache on first read. It can return null, which GetAlexaCompatibleDevices
        /// treats as an unsupported device type.
        /// </summary>
        [JsonIgnore]
        public DevicePropertyInfo DevicePropertyInfo
        {
            get
            {
                InitDeviceProperties();
                return _propertyInfo;
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Used only to resolve AlexaSmartHomeDevice instances in CreateDefaultSmartHomeDevices.
        /// </summary>
        private IServiceProvider ServiceProvider { get; }
        /// <summary>
        /// Taken from Repository.RepositoryLogger in OfRepository.
        /// CreateFriendlyRoomThermostateNames writes trace output through it, so that path also
        /// needs OfRepository to have been called.
        /// </summary>
        private ILogger Logger { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// A null provider is rejected immediately, so entry creation never fails later on a
        /// missing provider.
        /// </summary>
        public Device(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        #endregion

        #endregion

        #region Public Methods
        /// <summary>
        /// Attaches the repository and copies its logger, then returns the same instance so the
        /// call can be chained right after resolving the device.
        /// </summary>
        public Device OfRepository(IDeviceRepository repository)
        {
            Repository = repository;
            Logger = Repository.RepositoryLogger;
            return this;
        }
        /// <summary>
        /// Returns the operatable channels of the one channel whose IseId matches channelId,
        /// keeping only those that offer every action whose flag is true.
        /// </summary>
        public List<OperatableChannel> OperatableChannels(string channelId, bool mustCanTurnOn, bool mustCanTurnOff, bool mustCanSetTargetTemperature, bool mustCanIncrementTargetTemperature, bool mustCanDecrementTargetTemperature, bool mustCanSetPercentage, bool mustCanIncrementPercentage, bool mustCanDecrementPercentage, bool mustCanSetRange, bool mustCanIncrementRange, bool mustCanDecrementRange, bool mustCanSetMode, bool mustCanToggle)
        {
            // Each Where keeps a channel when the flag is false or the action is present; a true
            // flag means the action is required, and a false flag never excludes anything.
            // Example: with only mustCanTurnOn and mustCanToggle set, a channel offering turnOn,
            // turnOff and toggle passes, but one offering only turnOn does not. Convert.ToInt32
            // parses channelId inside the predicate, so it runs once per channel.
            return DevicePropertyInfo.PropertyAttribute.GetOperatableChannels(Channels.Where(ch => ch.IseId == Convert.ToInt32(channelId)).ToList(), Repository.ClientConfiguration)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.turnOn) == mustCanTurnOn || mustCanTurnOn == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.turnOff) == mustCanTurnOff || mustCanTurnOff == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.setTargetTemperature) == mustCanSetTargetTemperature || mustCanSetTargetTemperature == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.incrementTargetTemperature) == mustCanIncrementTargetTemperature || mustCanIncrementTargetTemperature == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.decrementTargetTemperature) == mustCanDecrementTargetTemperature || mustCanDecrementTargetTemperature == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.setPercentage) == mustCanSetPercentage || mustCanSetPercentage == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.incrementPercentage) == mustCanIncrementPercentage || mustCanIncrementPercentage == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.decrementPercentage) == mustCanDecrementPercentage || mustCanDecrementPercentage == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.setRange) == mustCanSetRange || mustCanSetRange == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.incrementRange) == mustCanIncrementRange || mustCanIncrementRange == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.decrementRange) == mustCanDecrementRange || mustCanDecrementRange == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.setMode) == mustCanSetMode || mustCanSetMode == false)
                .Where(oc => oc.Actions.Contains(OperationDatapointNameEnum.toggle) == mustCanToggle || mustCanToggle == false)
                .ToList();
        }
        /// <summary>
        /// Builds every Alexa entry for this device, recording skipped channels in ignoredList. A
        /// device whose property info is missing, or that can neither operate nor query a value,
        /// yields an empty list and has all its channels marked ignored.
        /// </summary>
        public List<AlexaSmartHomeDevice> GetAlexaCompatibleDevices(IGaldaRelClientLogger clientLogger, List<IgnoredDeviceChannel> ignoredList, HConnectClientConfiguration config, ILogger logger)
        {
            clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, $"Creating Alexa devices for homematic device {this.Name} [{this.Address}]");

            // Unknown works as the "not rejected" marker; only the two checks below change it.
            var ignoreReason = IgnoredDeviceChannelReason.Unknown;
            if (DevicePropertyInfo == null)
            {
                ignoreReason = IgnoredDeviceChannelReason.DeviceTypeNotSupported;
            }
            else if (DevicePropertyInfo.CanOperate == false && DevicePropertyInfo.CanQueryValue == false)
            {
                ignoreReason = IgnoredDeviceChannelReason.DeviceCannotOperate;
            }

            // A rejected device stops here, so no channel of it reaches the naming code.
            if (ignoreReason != IgnoredDeviceChannelReason.Unknown)
            {
                clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, $"Ignoring all channels of device. Reason: {ignoreReason}");
                foreach (var channel in Channels)
                {
                    ignoredList.Add(this, channel.Originalname, ignoreReason, true);
                }
                return Enumerable.Empty<AlexaSmartHomeDevice>().ToList();
            }

            // A device whose attribute is an IgnoreAttribute is listed as ignored but still
            // processed below. The reason passed here is still Unknown, because neither rejection
            // check above set one.
            if (this.DevicePropertyInfo.PropertyAttribute is IgnoreAttribute)
            {
                clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, "Adding channels of device, but also adding channels to ignorelist because device is ignored: Device == IgnoreAttribute");
                foreach (var channel in Channels)
                {
                    ignoredList.Add(this, channel.Originalname, ignoreReason, true);
                }
            }

            var compatibleDevices = new List<AlexaSmartHomeDevice>();

            // The attribute decides which channels are operatable. The configuration passed in is
            // used here, not Repository.ClientConfiguration as in OperatableChannels.
            var operatableChannels = this.DevicePropertyInfo.PropertyAttribute.GetOperatableChannels(this.Channels, config);
            // All channels add to one shared list, so CreateCompatibleDevices can drop names that
            // an earlier channel of this device already produced.
            operatableChannels.ForEach(oc => CreateCompatibleDevices(clientLogger, oc, config, compatibleDevices, logger));
            return compatibleDevices;
        }

        /// <summary>
        /// Works out the texts to put in place of [room] in namePattern. It yields several entries
        /// when real room names are used and the channel sits in several rooms, none when it sits
        /// in no room, and otherwise one name taken from the channel's friendly name.
        /// </summary>
        private List<string> GetRoomNameReplacements(OperatableChannel operatableChannel, bool useRealRoomName, string namePattern, List<string> roomsWithSpaces, List<WherePrefix> wherePrefixes, string fixedName)
        {
            var replacements = new List<string>();
            // A pattern without [room] needs no room text, so the empty list is returned and
            // callers substitute nothing.
            if (namePattern.Contains("[room]", StringComparison.OrdinalIgnoreCase) == false)
            {
                return replacements;
            }

            var origName = operatableChannel.FriendlyName.Trim();
            if (useRealRoomName)
            {
                var channelId = operatableChannel.ChannelIseId.ToString();
                // The room list is matched by comparing each room channel's IseId string with the
                // channel's id converted to text.
                var rooms = Repository.GetRoomList()
                                .Rooms
                                .Where(r => r.Channels.Any(rc => rc.IseId == channelId));

                replacements.AddRange(rooms.Select(room => room.Name));
            }
            else
            {
                // Decides which side of the friendly name holds the room. Example: "[room] {name}"
                // puts [room] at index 0 and {name} at index 7, so this is true and the room is
                // taken from the front. If {name} is missing, IndexOf gives -1 and the room is
                // taken from the back.
                var nameAfterRoom = namePattern.IndexOf("{name}", StringComparison.OrdinalIgnoreCase) > namePattern.IndexOf("[room]", StringComparison.OrdinalIgnoreCase);
                var roomName = string.Empty;

                if (string.IsNullOrEmpty(fixedName) == false)
                {
                    // fixedName is expected to occur in the trimmed friendly name; the only caller
                    // passing one matched it at the start or end. Example: friendly name "Kitchen
                    // Light", fixedName "Light", pattern "[room] {name}" gives the text before
                    // "Light", which is "Kitchen".
                    roomName = nameAfterRoom ? origName.Substring(0, origName.IndexOf(fixedName, StringComparison.OrdinalIgnoreCase)).Trim() : origName.Substring(origName.IndexOf(fixedName, StringComparison.OrdinalIgnoreCase) + fixedName.Length).Trim();
                    // The first where-prefix entry whose RoomNames contains the room, compared
                    // with OrdinalIgnoreCase, supplies the text for a [where] token in the room
                    // name. With no match, the token is removed.
                    var wherePrefix = wherePrefixes.FirstOrDefault(wp => wp.RoomNames.Contains(roomName, StringComparison.OrdinalIgnoreCase));
                    var where = wherePrefix == null ? string.Empty : wherePrefix.Prefix;
                    roomName = roomName.ReplaceCaseInsensitive("[where]", where).Trim();
                }
                else
                {
                    // Multi-word room names are checked first, in list order, so the first
                    // configured entry found anywhere in the name wins over the single-word split
                    // below.
                    foreach (var roomWithSpace in roomsWithSpaces)
                    {
                        if (origName.Contains(roomWithSpace, StringComparison.OrdinalIgnoreCase))
                        {
                            roomName = roomWithSpace;
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(roomName))
                    {
                        // Splits at the first space. Example: "Kitchen Thermostat" gives "Kitchen"
                        // when the room comes first and "Thermostat" when it comes last. With no
                        // space, the whole name is used either way, since IndexOf gives -1 and -1
                        // + 1 is 0.
                        roomName = nameAfterRoom ? origName.Substring(0, origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase) < 0 ? origName.Length : origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase)).Trim() : origName.Substring(origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase) + 1).Trim();
                        var wherePrefix = wherePrefixes.FirstOrDefault(wp => wp.RoomNames.Contains(roomName, StringComparison.OrdinalIgnoreCase));
                        var where = wherePrefix == null ? string.Empty : wherePrefix.Prefix;
                        roomName = roomName.ReplaceCaseInsensitive("[where]", where).Trim();
                    }
                }

                replacements.Add(roomName);
            }

            return replacements;
        }

        /// <summary>
        /// Derives the text for {name} by finding the room part of the friendly name, the same way
        /// as GetRoomNameReplacements but without fixed names or where prefixes, and taking what
        /// lies on the other side of it.
        /// </summary>
        private string GetNameReplacement(OperatableChannel operatableChannel, string namePattern, List<string> roomsWithSpaces)
        {
            var deviceName = string.Empty;
            if (namePattern.Contains("{name}", StringComparison.OrdinalIgnoreCase) == false)
            {
                return deviceName;
            }

            var origName = operatableChannel.FriendlyName.Trim();
            // Same ordering rule as in GetRoomNameReplacements: true when {name} comes after
            // [room] in the pattern.
            var nameAfterRoom = namePattern.IndexOf("{name}", StringComparison.OrdinalIgnoreCase) > namePattern.IndexOf("[room]", StringComparison.OrdinalIgnoreCase);
            string roomName = string.Empty;

            foreach (var roomWithSpace in roomsWithSpaces)
            {
                if (origName.Contains(roomWithSpace, StringComparison.OrdinalIgnoreCase))
                {
                    roomName = roomWithSpace;
                    break;
                }
            }
            if (string.IsNullOrEmpty(roomName))
            {
                roomName = nameAfterRoom ? origName.Substring(0, origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase) < 0 ? origName.Length : origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase)).Trim() : origName.Substring(origName.IndexOf(" ", StringComparison.OrdinalIgnoreCase) + 1).Trim();
                // [where] tokens are removed rather than filled here, because this room text only
                // locates the boundary in the friendly name.
                roomName = roomName.ReplaceCaseInsensitive("[where]", "").Trim();
            }

            // Example: "Kitchen Thermostat" with room "Kitchen" and {name} after [room] gives
            // "Thermostat". With the order reversed and room "Thermostat", it gives the text
            // before it, "Kitchen".
            deviceName = nameAfterRoom ? origName.Substring(origName.IndexOf(roomName, StringComparison.OrdinalIgnoreCase) + roomName.Length).Trim() : origName.Substring(0, origName.IndexOf(roomName, StringComparison.OrdinalIgnoreCase)).Trim();
            deviceName = deviceName.ReplaceCaseInsensitive("[where]", "").Trim();

            return deviceName;
        }

        /// <summary>
        /// Names for room thermostats built from RoomThermostateHandling.NamePattern and
        /// ReversePattern. It falls back to the channel's own friendly name when the pattern cannot
        /// be applied or nothing usable results. This path sets no configuration error.
        /// </summary>
        private List<string> CreateFriendlyRoomThermostateNames(IGaldaRelClientLogger clientLogger, OperatableChannel operatableChannel, HConnectClientConfiguration config, out string invalidConfigurationError)
        {
            clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, "RoomThermostateNaming: Create Alexa Friendly name for " + operatableChannel.FriendlyName);
            var wherePrefixes = config.WherePrefixes;
            var roomThermostateHandling = config.RoomThermostateHandling;
            var roomsWithSpaces = roomThermostateHandling.RoomsWithMoreThanOneWord;

            var namePattern = string.IsNullOrEmpty(roomThermostateHandling.NamePattern) ? string.Empty : roomThermostateHandling.NamePattern;
            var reversePattern = string.IsNullOrEmpty(roomThermostateHandling.ReversePattern) ? string.Empty : roomThermostateHandling.ReversePattern;

            // Set before any return so the out parameter is always assigned; every return below
            // leaves it empty.
            invalidConfigurationError = string.Empty;

            if (string.IsNullOrEmpty(namePattern))
            {
                return new List<string> { operatableChannel.FriendlyName };
            }

            // With an empty pattern, a pattern with neither token, or one with {name} but no
            // [room], the name stays as it is. Past these checks the pattern always contains
            // [room].
            if (namePattern.Contains("[room]", StringComparison.OrdinalIgnoreCase) == false && namePattern.Contains("{name}", StringComparison.OrdinalIgnoreCase) == false)
            {
                return new List<string> { operatableChannel.FriendlyName };
            }

            if (namePattern.Contains("{name}", StringComparison.OrdinalIgnoreCase) && namePattern.Contains("[room]", StringComparison.OrdinalIgnoreCase) == false)
            {
                return new List<string> { operatableChannel.FriendlyName };
            }

            // An empty fixedName makes GetRoomNameReplacements use the multi-word room list and
            // the first-space split.
            var roomNameReplacements = GetRoomNameReplacements(operatableChannel, roomThermostateHandling.UseRealRoomName, namePattern, roomsWithSpaces, wherePrefixes, string.Empty);
            Logger.LogTrace("Room name replacements for '{Devicename}'{NewLine}{Replacements}", operatableChannel.FriendlyName, Environment.NewLine, string.Join(Environment.NewLine, roomNameReplacements));

            var deviceNameReplacement = GetNameReplacement(operatableChannel, namePattern, roomsWithSpaces);
            Logger.LogTrace("Device name replacement for '{Devicename}' is '{Replacement}'", operatableChannel.FriendlyName, deviceNameReplacement);
            var newNames = new List<string>();
            // For each room text, the forward name and then the reversed name are built. Each is
            // cleaned of problem words, trimmed and added only when non-empty and not already
            // present, ignoring case.
            foreach (var roomNameReplacement in roomNameReplacements)
            {
                var newName = namePattern.ReplaceCaseInsensitive("[room]", roomNameReplacement);
                if (string.IsNullOrEmpty(deviceNameReplacement) == false)
                {
                    newName = newName.ReplaceCaseInsensitive("{name}", deviceNameReplacement);
                }
                newName = newName.ReplaceProblemWords(config.ProblemWords).Trim();
                if (string.IsNullOrEmpty(newName) == false && newNames.Contains(newName, StringComparison.OrdinalIgnoreCase) == false)
                {
                    newNames.Add(newName);
                }
                // The reverse pattern is optional; when it is set, each room yields up to two
                // names.
                if (string.IsNullOrEmpty(reversePattern) == false)
                {
                    newName = reversePattern.ReplaceCaseInsensitive("[room]", roomNameReplacement);
                    if (string.IsNullOrEmpty(deviceNameReplacement) == false)
                    {
                        newName = newName.ReplaceCaseInsensitive("{name}", deviceNameReplacement);
                    }
                    newName = newName.ReplaceProblemWords(config.ProblemWords).Trim();
                    if (string.IsNullOrEmpty(newName) == false && newNames.Contains(newName, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        newNames.Add(newName);
                    }
                }
            }

            if (newNames.Any())
            {
                Logger.LogTrace("Created the following friendly RoomThermostate names for '{ChannelName}':{NewLine}{NewNames}", operatableChannel.FriendlyName, Environment.NewLine, string.Join(Environment.NewLine, newNames));
            }

            // A non-empty result is returned as is. With nothing built and no device name there is
            // nothing to fall back on except the original friendly name.
            if (newNames.Any() || string.IsNullOrEmpty(deviceNameReplacement))
            {
                if (newNames.Any())
                {
                    return newNames;
                }
                else
                {
                    return new List<string> { operatableChannel.FriendlyName };
                }
            }

            // Reached only when no name was built but a device name exists, for example when real
            // room names are used and the channel is in no room. Only {name} is substituted here;
            // [room] is left unsubstituted.
            var newDefaultName = namePattern.ReplaceCaseInsensitive("{name}", deviceNameReplacement).ReplaceProblemWords(config.ProblemWords).Trim();
            if (string.IsNullOrEmpty(newDefaultName) == false && newNames.Contains(newDefaultName, StringComparison.OrdinalIgnoreCase) == false)
            {
                newNames.Add(newDefaultName);
            }

            if (newNames.Any())
            {
                return newNames;
            }

            return new List<string> { operatableChannel.FriendlyName };
        }

        /// <summary>
        /// Names for other channels built from the configured name reversals. Every reversal whose
        /// word list matches the friendly name adds names to one shared, case-insensitively
        /// de-duplicated list. It falls back to the friendly name, with problem words replaced,
        /// when nothing is produced.
        /// </summary>
        private List<string> CreateFriendlyDefaultNames(IGaldaRelClientLogger clientLogger, OperatableChannel operatableChannel, HConnectClientConfiguration config, out string invalidConfigurationError)
        {
            clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, "DefaultNaming: Create Alexa Friendly name for " + operatableChannel.FriendlyName);
            var newNames = new List<string>();
            var wherePrefixes = config.WherePrefixes;
            var nameReversals = config.NameReversals;

            // All reversals are tried, not just the first match, so one channel can collect names
            // from several reversals.
            foreach (var nameReversal in nameReversals)
            {
                var matchedName = string.Empty;
                foreach (var name in nameReversal.Names)
                {
                    // A word matches only as a whole leading or trailing word. Example: "Kitchen
                    // Light" matches "Light" through EndsWith(" Light"), while "Kitchen Lights"
                    // does not. The first matching word of the reversal is used.
                    if (operatableChannel.FriendlyName.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) || operatableChannel.FriendlyName.EndsWith(" " + name, StringComparison.OrdinalIgnoreCase))
                    {
                        matchedName = name;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(matchedName) == false)
                {
                    clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Applying name reversal " + nameReversal.NameReversalName);

                    var nameRoomName = nameReversal.UseRealRoomName;
                    var nameNamePattern = string.IsNullOrEmpty(nameReversal.ReversalPattern) ? string.Empty : nameReversal.ReversalPattern;
                    var nameReversePattern = string.IsNullOrEmpty(nameReversal.Reversal) ? string.Empty : nameReversal.Reversal;

                    // A reversal without a pattern is skipped, and the loop moves on to the next
                    // reversal.
                    if (string.IsNullOrEmpty(nameNamePattern))
                    {
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Reversal pattern not set. Not appyling name reversal");
                        continue;
                    }

                    // Without real room names, both tokens are required. An invalid reversal
                    // returns at once with an error and drops any names that earlier reversals
                    // built.
                    if (nameRoomName == false)
                    {
                        if ((nameNamePattern.Contains("[room]", StringComparison.OrdinalIgnoreCase) == false || nameNamePattern.Contains("{name}", StringComparison.OrdinalIgnoreCase) == false))
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "UseRealRoomName: false without [room] and {name} pattern is not valid. Ignoring naming for this device and continue with default naming");

                            invalidConfigurationError = "NameReversals Configuration Error ==> UseRealRoomName: false without [room] and {name} pattern is not valid. Ignoring naming for this device and continue with default naming.";
                            return new List<string> { operatableChannel.FriendlyName };
                        }
                    }

                    // This check only has an effect when UseRealRoomName is true, because the
                    // false case was already caught above.
                    if (nameNamePattern.Contains("{name}", StringComparison.OrdinalIgnoreCase) && nameNamePattern.Contains("[room]", StringComparison.OrdinalIgnoreCase) == false)
                    {
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Usage of {name} without usage of [room] is not valid. Ignoring naming for this device and continue with default naming");

                        invalidConfigurationError = "NameReversals Configuration Error ==> Usage of {name} without usage of [room] is not valid. Ignoring naming for this device and continue with default naming.";
                        return new List<string> { operatableChannel.FriendlyName };
                    }

                    // The matched word is passed as the fixed name, so the room text is whatever
                    // lies on the other side of that word in the friendly name.
                    var roomNameReplacements = GetRoomNameReplacements(operatableChannel, nameRoomName, nameNamePattern, new List<string>(), wherePrefixes, matchedName);

                    // {name} is filled with the matched word itself, not with text derived from
                    // the friendly name.
                    var deviceName = matchedName;
                    foreach (var roomNameReplacement in roomNameReplacements)
                    {
                        // ReversalOnly suppresses the forward pattern, so only reversed names are
                        // produced for this reversal.
                        if (nameReversal.ReversalOnly == false)
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "==============================");
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Start naming N : " + nameNamePattern);
                            var newName = nameNamePattern.ReplaceCaseInsensitive("[room]",
                                                                           roomNameReplacement);
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceRoom) => " + newName);
                            if (string.IsNullOrEmpty(deviceName) == false)
                            {
                                newName = newName.ReplaceCaseInsensitive("{name}", deviceName);
                                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceName) => " + newName);
                            }
                            newName = newName.ReplaceProblemWords(config.ProblemWords).Trim();
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceCust) => " + newName);
                            if (string.IsNullOrEmpty(newName) == false)
                            {
                                if (newNames.Contains(newName, StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(NEW NAME   ) => " + newName);
                                    newNames.Add(newName);
                                }
                                else
                                {
                                    clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(already xst) => " + newName);
                                }
                            }
                            else
                            {
                                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(is empty   ) => " + newName);
                            }
                        }

                        // This continue moves on to the next room text, not to the next reversal.
                        if (string.IsNullOrEmpty(nameReversePattern))
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Reverse pattern not set. Skipping reverse naming");
                            continue;
                        }

                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "==============================");
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Start naming R : " + nameReversePattern);
                        var reversedNewName = nameReversePattern.ReplaceCaseInsensitive("[room]",
                                                                                 roomNameReplacement);
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceRoom) => " + reversedNewName);
                        if (string.IsNullOrEmpty(deviceName) == false)
                        {
                            reversedNewName = reversedNewName.ReplaceCaseInsensitive("{name}", deviceName);
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceName) => " + reversedNewName);
                        }
                        reversedNewName = reversedNewName.ReplaceProblemWords(config.ProblemWords).Trim();
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceCust) => " + reversedNewName);
                        if (string.IsNullOrEmpty(reversedNewName) == false)
                        {
                            if (newNames.Contains(reversedNewName, StringComparison.OrdinalIgnoreCase) == false)
                            {
                                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(NEW NAME   ) => " + reversedNewName);
                                newNames.Add(reversedNewName);
                            }
                            else
                            {
                                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(already xst) => " + reversedNewName);
                            }
                        }
                        else
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(is empty   ) => " + reversedNewName);
                        }
                    }

                    // newNames covers every reversal processed so far. This default is added only
                    // when none of them produced a name, and only {name} is substituted in it.
                    if (newNames.Any() == false && string.IsNullOrEmpty(deviceName) == false)
                    {
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "==============================");
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "No results for single NameReversal. Adding default");
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Start naming R : " + nameNamePattern);
                        var newDefaultName = nameNamePattern.ReplaceCaseInsensitive("{name}",
                                                                             deviceName).ReplaceProblemWords(config.ProblemWords).Trim();
                        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceCust) => " + newDefaultName);
                        if (newNames.Contains(newDefaultName, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(NEW NAME   ) => " + newDefaultName);
                            newNames.Add(newDefaultName);
                        }
                        else
                        {
                            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(already xst) => " + newDefaultName);
                        }
                    }
                }
            }

            // Reached when no reversal matched or none produced a name. The original friendly name
            // is used with problem words replaced, and it is not trimmed here.
            if (newNames.Any() == false)
            {
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "==============================");
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "No results for all NameReversals. Adding as is");
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Start naming A : " + operatableChannel.FriendlyName);
                var newName = operatableChannel.FriendlyName.ReplaceProblemWords(config.ProblemWords);
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(replaceCust) => " + newName);
                newNames.Add(newName);
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "(NEW NAME   ) => " + newName);
            }

            // The early error returns above are the only way this method hands back a non-empty
            // error.
            invalidConfigurationError = string.Empty;
            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "Finished naming. Returning the following names for this channel:");
            foreach (var name in newNames)
            {
                clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, "===> " + name);
            }

            return newNames;
        }

        /// <summary>
        /// Builds the entries for one operatable channel: one per possible name, each with an id
        /// suffix and, when heater boosting applies, a matching boost entry. It returns null when a
        /// remote control channel sits in an excluded room.
        /// </summary>
        private List<AlexaSmartHomeDevice> CreateDefaultSmartHomeDevices(IGaldaRelClientLogger clientLogger, OperatableChannel operatableChannel, HConnectClientConfiguration config, ILogger logger)
        {
            clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, $"Creating DefaultSmartHomeDevices for channel {operatableChannel.FriendlyName} [{operatableChannel.ChannelIseId}]");

            #region RemoteControl

            // Matches the exact RemoteControlAttribute type, so derived attribute types are not
            // excluded. A null or empty exclusion list never excludes anything.
            if (operatableChannel.Device.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(RemoteControlAttribute) &&
                (config.RemoteControlConfig.ExcludeRooms?.Any() ?? false) &&
                operatableChannel.Rooms.Any(operatableChannelRoom => config.RemoteControlConfig.ExcludeRooms.Contains(operatableChannelRoom, StringComparison.OrdinalIgnoreCase)))
            {
                clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, "Channel is RemoteControl and excluded by config for room");
                return null;
            }

            #endregion

            #region Init Variables

            var propertyAttribute = operatableChannel.Device.DevicePropertyInfo.PropertyAttribute;

            var isRoomThermostate = propertyAttribute.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate;
            var roomThermostateHandling = config.RoomThermostateHandling;
            var roomThermostateUsage = roomThermostateHandling.RoomThermostateUsage;

            // These two device types mark entries as virtual heater group devices.
            var isVirtualHeaterGroupDevice = operatableChannel.Device.DeviceType == DeviceTypeEnum.HM_CC_VG_1 || operatableChannel.Device.DeviceType == DeviceTypeEnum.HmIP_HEATING;

            var replacingAlexaDeviceId = operatableChannel.ApplianceId;
            // True only for room thermostats configured to be ignored. It is used negated when
            // ExposeToAlexa is set below.
            var exposeToAlexa = isRoomThermostate && roomThermostateUsage == RoomThermostateUsageEnum.Ignore;

            // Room thermostats use the room-thermostat pattern, and every other channel uses the
            // name reversals. Either way the list is not empty, and a configuration error is only
            // logged.
            List<string> possibleDeviceNames;
            if (isRoomThermostate)
            {
                possibleDeviceNames = CreateFriendlyRoomThermostateNames(clientLogger, operatableChannel, config, out var invalidConfigurationError);
                if (string.IsNullOrEmpty(invalidConfigurationError) == false)
                {
                    logger.LogError("Channel: {OperatableChannelFriendlyName} ==> {InvalidConfigurationError}", operatableChannel.FriendlyName, invalidConfigurationError);
                }
            }
            else
            {
                possibleDeviceNames = CreateFriendlyDefaultNames(clientLogger, operatableChannel, config, out var invalidConfigurationError);
                if (string.IsNullOrEmpty(invalidConfigurationError) == false)
                {
                    logger.LogError("Channel: {OperatableChannelFriendlyName} ==> {InvalidConfigurationError}", operatableChannel.FriendlyName, invalidConfigurationError);
                }
            }

            var alexaDevices = new List<AlexaSmartHomeDevice>();
            int multiNameCounter = 0;
            #endregion

            #region Create Alexa Devices

            // The counter starts at 1, so an ApplianceId of A yields A_1, A_2 and so on, one per
            // name. This keeps several names of one channel from sharing an id.
            foreach (var friendlyName in possibleDeviceNames)
            {
                multiNameCounter++;
                // Categories are computed again for each name from the configuration and the
                // channel.
                var displayCategories = propertyAttribute.GetDisplayCategories(config, operatableChannel);
                var applianceCategories = propertyAttribute.GetApplianceCategories(config, operatableChannel);

                var newDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                       .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.RealDevice)
                                       .WithDisplayCategories(displayCategories.ToArray())
                                       .WithApplianceCategories(applianceCategories.ToArray());
                newDevice.ApplianceId = $"{replacingAlexaDeviceId}_{multiNameCounter}";
                newDevice.ManufacturerName = config.CustomDeviceManufacturerName;
                newDevice.ModelName = "HMGW:" + DeviceType.ToRepresentation();
                newDevice.Version = config.AlexaDeviceVersion;
                // The raw name is cleaned here, while the boost pattern below receives the
                // uncleaned name.
                newDevice.FriendlyName = friendlyName?.CleanFriendlyName() ?? string.Empty;
                newDevice.FriendlyDescription = operatableChannel.FriendlyDescription;
                newDevice.IsReachable = this.Unreachable == false;
                newDevice.Actions = operatableChannel.Actions.Select(a => a.ToString()).ToArray();
                newDevice.OperatableChannels = new List<OperatableChannel> { operatableChannel };
                newDevice.Scopes = operatableChannel.Scopes;
                newDevice.Rooms = operatableChannel.Rooms;
                newDevice.Trades = operatableChannel.Trades;
                newDevice.ThermostateDeviceType = propertyAttribute.ThermostateDeviceType;
                // An entry is exposed only when the attribute can operate, the channel is not
                // ignored, and the channel is either not a room thermostat or one whose usage is
                // Use. Example: a room thermostat with usage Ignore is never exposed.
                newDevice.ExposeToAlexa = exposeToAlexa == false
                                       && propertyAttribute.CanOperate
                                       && operatableChannel.IgnoreChannel == false
                                       && (!isRoomThermostate || roomThermostateUsage == RoomThermostateUsageEnum.Use);
                newDevice.IsVirtualHeaterGroupDevice = isVirtualHeaterGroupDevice;
                newDevice.DeviceIseId = this.IseId;
                newDevice.ChannelIseId = operatableChannel.ChannelIseId;

                alexaDevices.Add(newDevice);

                // A boost entry is created only for exposed entries, when boosting is enabled and
                // the channel has a boost datapoint.
                if (newDevice.ExposeToAlexa && config.HeaterConfiguration.AddBoostingForHeaters && operatableChannel.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.boost))
                {
                    var boostApplianceId = $"{replacingAlexaDeviceId}_{multiNameCounter}_BOOST";
                    var boostDatapointList = new Dictionary<OperationDatapointNameEnum, int>();
                    var boostDp = operatableChannel.OperationDatapointIseIds.FirstOrDefault(dp => dp.Key == OperationDatapointNameEnum.boost);
                    // The boost datapoint is registered under turnOn, so switching the boost entry
                    // on addresses the boost datapoint.
                    boostDatapointList.Add(OperationDatapointNameEnum.turnOn, boostDp.Value);
                    var boostOperatableChannel = new OperatableChannel
                    {
                        Device = operatableChannel.Device,
                        Actions = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.turnOn },
                        OperationDatapointIseIds = boostDatapointList,
                        ApplianceId = operatableChannel.ApplianceId?.CleanApplianceId() ?? string.Empty,
                        ChannelIseId = operatableChannel.ChannelIseId,
                        FriendlyDescription = operatableChannel.FriendlyDescription,
                        FriendlyName = operatableChannel.FriendlyName
                    };

                    // A special room device configuration named "Heater", compared ignoring case,
                    // has its Trade text removed from the boost name. Replace collapses each pair
                    // of spaces left by the removal into one.
                    var specialHeaterConfig = config.SpecialRoomDeviceConfiguration.FirstOrDefault(cfg => cfg.Name.Equals("Heater", StringComparison.OrdinalIgnoreCase));
                    var boostingFriendlyName = config.HeaterConfiguration.BoostingUtterancePattern
                                         .ReplaceCaseInsensitive("{deviceName}", friendlyName)
                                         .ReplaceCaseInsensitive("{boostingUtterance}", config.HeaterConfiguration.BoostingUtterance);
                    if (specialHeaterConfig != null)
                    {
                        boostingFriendlyName = boostingFriendlyName
                                         .ReplaceCaseInsensitive(specialHeaterConfig.Trade, "")
                                         .Replace("  ", " ")
                                         .Trim();
                    }

                    // The boost entry uses the attribute's static category lists, not the
                    // per-channel ones computed above.
                    var boostDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                                     .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.RealDevice)
                                                     .WithDisplayCategories(propertyAttribute.DisplayCategories.ToArray())
                                                     .WithApplianceCategories(propertyAttribute.ApplianceCategories.ToArray());
                    boostDevice.ApplianceId = boostApplianceId;
                    boostDevice.ManufacturerName = config.CustomDeviceManufacturerName;
                    boostDevice.ModelName = "HMGW:" + DeviceType.ToRepresentation();
                    boostDevice.Version = config.AlexaDeviceVersion;
                    boostDevice.FriendlyName = boostingFriendlyName?.CleanFriendlyName() ?? string.Empty;
                    boostDevice.FriendlyDescription = config.HeaterConfiguration.BoostingDescriptionPattern.TryFormat(boostingFriendlyName);
                    boostDevice.IsReachable = this.Unreachable == false;
                    boostDevice.Actions = new string[] { OperationDatapointNameEnum.turnOn.ToString() };
                    boostDevice.OperatableChannels = new List<OperatableChannel> { boostOperatableChannel };
                    boostDevice.Scopes = operatableChannel.Scopes;
                    boostDevice.Rooms = operatableChannel.Rooms;
                    boostDevice.Trades = operatableChannel.Trades;
                    // Given the guard above, which already requires the channel not to be ignored,
                    // this always evaluates to true.
                    boostDevice.ExposeToAlexa = operatableChannel.IgnoreChannel == false;
                    boostDevice.DeviceIseId = this.IseId;
                    boostDevice.ChannelIseId = operatableChannel.ChannelIseId;
                    boostDevice.IsHeaterBoostDevice = true;

                    alexaDevices.Add(boostDevice);
                }
            }
            #endregion

            return alexaDevices;
        }

        /// <summary>
        /// Adds the channel's entries to the shared list. Nothing is added when the channel was
        /// excluded (null) or produced no entries.
        /// </summary>
        private void CreateCompatibleDevices(IGaldaRelClientLogger clientLogger, OperatableChannel oc, HConnectClientConfiguration config, List<AlexaSmartHomeDevice> destinationList, ILogger logger)
        {
            var defaultDevices = this.CreateDefaultSmartHomeDevices(clientLogger, oc, config, logger);
            if(defaultDevices == null || defaultDevices.Any() == false)
            {
                return;
            }

            foreach (var standardDeviceToAdd in defaultDevices)
            {
                // The friendly name comparison is ordinal and case-sensitive, so the first entry
                // with a given name wins. Names differing only in case are all kept.
                if (destinationList.Any(cd => cd.FriendlyName.Equals(standardDeviceToAdd.FriendlyName)) == false)
                {
                    destinationList.Add(standardDeviceToAdd);
                }
            }
        }

        /// <summary>
        /// The lookup runs only while the cache is null. The DeviceType setter empties the cache so
        /// the next read picks up the new type.
        /// </summary>
        private void InitDeviceProperties()
        {
            if (_propertyInfo == null)
            {
                _propertyInfo = DeviceType.GetHomematicPropertyInfo();
            }
        }
        /// <summary>
        /// Returns the device name, which can be null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion

    }
}
