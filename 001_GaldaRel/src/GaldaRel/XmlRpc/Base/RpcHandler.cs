/*
 * Takes batches of events pushed by the XML-RPC interfaces and routes each one to the right
 * gateway, the backend router, notification services and the Alexa event gateway. HandleEvents is
 * the entry point: it groups events by interface, resolves the initialized RpcClient and its
 * ICcuGateway, and reads each datapoint's old value. It then runs the configured side effects
 * through ProcessConfigurationEvent, stores the new value in the gateway's DeviceStateList and
 * sends one ProactiveState event per reportable device and connected account. The side effects are
 * watched-channel forwarding, configured event, IFTTT, Pushover and SMS dispatch, and doorbell
 * events. Stamps and flags on each event's SourceDocument record whether it was handled, ignored
 * or skipped.
 */
using System.Diagnostics.CodeAnalysis;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.Models;
using static DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaApiValueExtensions;
using System.Text.Json;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Api;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GaldaRel.Controllers;
using GaldaRel.Models.Controller;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.Configuration;
using GaldaRel.Homematic.Manager.Interfaces;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using GaldaRel.Extensions;
using HConnectApiClients.Clients.Interfaces;
using GaldaRel.NetConfig;

namespace GaldaRel.XmlRpc.Base
{
    /// <summary>
    ///     Implements the proactively sent xmlrpc events from homematic
    /// </summary>
    public class RpcHandler
    {
        /// <summary>
        /// Kept so that services needed per call can be resolved later: the Pushover and IFTTT
        /// clients and NewAlexaGatewayEvent. The constructor rejects null, so it is never null.
        /// </summary>
        private IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Each Lazy below resolves its service on first use, so building the handler does not need
        /// the services to exist yet. A missing registration throws from GetRequiredService on
        /// first access rather than in the constructor.
        /// </summary>
        private Lazy<ILogger>
            LoggerInitializer { get; }

        private Lazy<IAlexaEventGateway>
            EventGatewayInitializer { get; }

        private Lazy<IHConnectClientDirectory>
            ClientDirectoryInitializer { get; }

        private Lazy<XmlRpc.Manager.IRpcClientInstanceManager>
            RpcClientInstanceManagerInitializer { get; }

        private IAlexaEventGateway AlexaEventGateway
        {
            get
            {
                return EventGatewayInitializer.Value;
            }
        }

        private XmlRpc.Manager.IRpcClientInstanceManager RpcClientInstanceManager
        {
            get
            {
                return RpcClientInstanceManagerInitializer.Value;
            }
        }

        /// <summary>
        /// Set once in the constructor. It only decides how verbose logging is for a given device
        /// address or user, never whether an event is processed.
        /// </summary>
        private GatewayDebugSettings DebugSettings { get; set; }

        /// <summary>
        /// HAlexa logger.
        /// </summary>
        protected ILogger Logger
        {
            get
            {
                return LoggerInitializer.Value;
            }
        }

        /// <summary>
        /// Gets the HConnect client directory.
        /// </summary>
        protected IHConnectClientDirectory ClientDirectory
        {
            get
            {
                return ClientDirectoryInitializer.Value;
            }
        }

        /// <summary>
        ///     Creates a new RpcHandler
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected RpcHandler(IServiceProvider serviceProvider)
        {
            this.ServiceProvider
                = serviceProvider
                    ?? throw new ArgumentNullException(nameof(serviceProvider));
            // The logger category comes from GetType(), so a derived handler logs under its own
            // runtime type name, not under RpcHandler.
            this.LoggerInitializer
                = new Lazy<ILogger>(
                        () => serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
            this.EventGatewayInitializer
                = new Lazy<IAlexaEventGateway>(
                        () => serviceProvider.GetRequiredService<IAlexaEventGateway>());
            this.ClientDirectoryInitializer
                = new Lazy<IHConnectClientDirectory>(
                        () => serviceProvider.GetRequiredService<IHConnectClientDirectory>());
            this.RpcClientInstanceManagerInitializer
                = new Lazy<XmlRpc.Manager.IRpcClientInstanceManager>(
                        () => serviceProvider.GetRequiredService<XmlRpc.Manager.IRpcClientInstanceManager>());
            // Debug settings are fetched eagerly, unlike the services above, so they are fixed for
            // the lifetime of the handler.
            this.DebugSettings
                = XmlRpc.DebugSettings.ForGateway();
        }

        /// <summary>
        /// Gets the configured events for the specified event from gateway configuration.
        /// </summary>
        private IEnumerable<ConfigurationHomematicEventsOption> ConfiguredHomematicEvents(ICcuGateway gateway, HomematicEvent homematicEvent)
        {
            // A gateway without configured events yields an empty sequence instead of null, so
            // callers can enumerate without checks.
            if ((gateway.ClientConfiguration.ConfigurationHomematicEventsOptions == null))
            {
                return Enumerable.Empty<ConfigurationHomematicEventsOption>();
            }
            // An option matches only when address, datapoint and parameter type all equal the
            // event's values, ignoring case. Where is deferred, so the filter runs each time the
            // result is enumerated.
            return gateway.ClientConfiguration.ConfigurationHomematicEventsOptions.Where((ConfigurationHomematicEventsOption e) => e.Address.Equals(homematicEvent.DeviceAddress, StringComparison.OrdinalIgnoreCase) && e.Datapoint.Equals(homematicEvent.EventKey, StringComparison.OrdinalIgnoreCase) && e.ParameterType.Equals(homematicEvent.EventValueType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the configured events for the specified IFTTT event from gateway configuration.
        /// </summary>
        private IEnumerable<ConfigurationIftttEventsOption> ConfiguredIftttEvents(ICcuGateway gateway, string homematicEventname)
        {
            if ((gateway.ClientConfiguration.ConfigurationIftttEventsOptions == null))
            {
                return Enumerable.Empty<ConfigurationIftttEventsOption>();
            }
            // Matches on the configured event name set by PossiblyProcessHomematicEvent, not on
            // device data; several options may share one name and all are returned.
            return gateway.ClientConfiguration.ConfigurationIftttEventsOptions.Where((ConfigurationIftttEventsOption e) => e.HomematicEventname.Equals(homematicEventname, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the configured events for the specified Pushover event from gateway configuration.
        /// </summary>
        private IEnumerable<ConfigurationPushoverEventsOption> ConfiguredPushoverEvents(ICcuGateway gateway, string homematicEventname)
        {
            if ((gateway.ClientConfiguration.ConfigurationPushoverEventsOptions == null))
            {
                return Enumerable.Empty<ConfigurationPushoverEventsOption>();
            }
            return gateway.ClientConfiguration.ConfigurationPushoverEventsOptions.Where((ConfigurationPushoverEventsOption e) => e.HomematicEventname.Equals(homematicEventname, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the configured events for the specified Sms event from gateway configuration.
        /// </summary>
        private IEnumerable<ConfigurationSmsEventsOption> ConfiguredSmsEvents(ICcuGateway gateway, string homematicEventname)
        {
            if ((gateway.ClientConfiguration.ConfigurationSmsEventsOptions == null))
            {
                return Enumerable.Empty<ConfigurationSmsEventsOption>();
            }
            return gateway.ClientConfiguration.ConfigurationSmsEventsOptions.Where((ConfigurationSmsEventsOption e) => e.HomematicEventname.Equals(homematicEventname, StringComparison.OrdinalIgnoreCase));
        }

        private async Task<bool> PossiblyProcessCurrentlyWatchingEvent(bool debugEnabled, ICcuGateway gateway, HomematicEvent homematicEvent, string username)
        {
            try
            {
                // With nothing watched the event is not forwarded on this path, and false is
                // returned so the caller can tell nothing was sent.
                if ((string.IsNullOrEmpty(gateway.CurrentlyWatchingEventsForChannel)))
                {
                    if (debugEnabled)
                    {
                        Logger.LogWarning("EVTQ >>> HomematicEvent is currently not watched: {HomemeticEvent} / Watched: {Watched}", homematicEvent.ToString(), gateway.CurrentlyWatchingEventsForChannel);
                    }
                    return false;
                }
                var watchedEvent = gateway.CurrentlyWatchingEventsForChannel;
                // "#AllChannels" acts as a wildcard; any other value must equal the event's device
                // address, ignoring case.
                if (!(watchedEvent.Equals("#AllChannels", StringComparison.OrdinalIgnoreCase) || watchedEvent.Equals(homematicEvent.DeviceAddress, StringComparison.OrdinalIgnoreCase)))
                {
                    if (debugEnabled)
                    {
                        Logger.LogWarning("EVTQ >>> HomematicEvent is currently not watched: {HomemeticEvent} / Watched: {Watched}", homematicEvent.ToString(), gateway.CurrentlyWatchingEventsForChannel);
                    }
                    return false;
                }
                // Channels are looked up by the event's device address. Names from the first match
                // fill in the event before it is sent.
                List<Channel> changedChannels = gateway.GetHomematicChannels(false, false, homematicEvent.DeviceAddress).ToList();
                var updatedChannels = gateway.PossiblyUpdateChannelName(changedChannels);
                // Falls back to the device address when no updated channel exists, and at 192 to a
                // fixed device name when no channel was found at all.
                homematicEvent.Channelname = (!updatedChannels.Any() ? homematicEvent.DeviceAddress : updatedChannels.First().Name);
                homematicEvent.Devicename = (!changedChannels.Any() ? "Homematic" : changedChannels.First().Device.Name);
                if (debugEnabled)
                {
                    Logger.LogInformation("EVTQ >>> HomematicEvent is going to be sent to backend");
                }
                // A reported failure is only logged. The method still returns true, because true
                // here means the event was handed to the router, not that delivery succeeded.
                var result = await ClientDirectory.Router.ReportEventToHConnect(username, homematicEvent);
                if (result.HasFailure)
                {
                    Logger.LogError("Unable to send HomematicEvent [WatchedChannelEvent] to HConnect: {HconnectResultFailureMessage}", result.FailureMessage);
                }
                else
                {
                    Logger.LogDebug("Successfully sent HomematicEvent [WatchedChannelEvent] to HConnect");
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including from the channel lookup, is logged and turned into
                // false, so this task never faults the Task.WhenAll in ProcessConfigurationEvent.
                Logger.LogError(e, "Unable to ProcessCurrentlyWatchingEvent: {HomematicEvent}", homematicEvent.ToString());
                return false;
            }
        }

        private async Task<bool> ProcessHomematicEvent(HomematicEvent homematicEvent, string username)
        {
            try
            {
                // Sends the event as already renamed by PossiblyProcessHomematicEvent. Only this
                // result decides the return value; exceptions become false.
                var result = await ClientDirectory.Router.ReportHomematicEventToHConnect(username, homematicEvent);
                if (result.HasFailure)
                {
                    Logger.LogError("Unable to send HomematicEvent to HConnect: {FailureMessage}", result.FailureMessage);
                    return false;
                }
                Logger.LogDebug("Successfully sent HomematicEvent to HConnect");
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(new EventId(1, null), e, "Unable to ProcessHomematicEvent");
                return false;
            }
        }

        private async Task<bool> ProcessSmsEvent(ICcuGateway gateway, HomematicEvent homematicEvent, ConfigurationSmsEventsOption smsEvent, string username)
        {
            try
            {
                // The recipient is found by matching its Description against the name stored in
                // the SMS option. A null recipient list throws here and is caught below as false.
                var smsRecipient = gateway.ClientConfiguration.ConfigurationSmsRecipientsOptions.FirstOrDefault((ConfigurationSmsRecipientsOption o) => o.Description.Equals(smsEvent.SmsRecipient, StringComparison.OrdinalIgnoreCase));
                bool isValidSmsRecipient = !(smsRecipient == null);
                if (!isValidSmsRecipient)
                {
                    return false;
                }
                // Recipient number and message must both be non-empty; otherwise false is returned
                // quietly without logging.
                bool isValidSmsRecipientNumber = !string.IsNullOrEmpty(smsRecipient.Recipient);
                if (!isValidSmsRecipientNumber)
                {
                    return false;
                }
                bool isValidMessage = !string.IsNullOrEmpty(smsEvent.Message);
                if (!isValidMessage)
                {
                    return false;
                }
                // Only the SMS option and the event reach the router; the recipient looked up
                // above is used for validation only.
                var result = await ClientDirectory.Router.ReportSmsEventToHConnect(username, smsEvent, homematicEvent);
                if (result.HasFailure)
                {
                    Logger.LogError("Unable to send SmsEvent to HConnect: {FailureMessage}", result.FailureMessage);
                    return false;
                }
                Logger.LogDebug("Successfully sent SmsEvent to HConnect");
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(new EventId(1, null), e, "Unable to ProcessSmsEvent");
                return false;
            }
        }

        private async Task<bool> ProcessPushoverEvent(ICcuGateway gateway, ConfigurationPushoverEventsOption pushoverEvent)
        {
            // This method has no try/catch. An exception here, such as a null key list, faults the
            // Task.WhenAll in PossiblyProcessHomematicEvent, whose catch then returns false for
            // the whole call even if other sends succeeded.
            ConfigurationPushoverApiKeysOption pushoverApiKeys = gateway.ClientConfiguration.ConfigurationPushoverApiKeysOptions.FirstOrDefault((ConfigurationPushoverApiKeysOption o) => o.Description.Equals(pushoverEvent.PushoverApiKey, StringComparison.OrdinalIgnoreCase));
            bool hasPushoverApiKeys = !(pushoverApiKeys == null);
            if (!hasPushoverApiKeys)
            {
                return false;
            }
            // Token, user key and message must each be non-empty before the client is resolved;
            // any gap returns false without logging.
            bool hasPushoverApplicationToken = !string.IsNullOrEmpty(pushoverApiKeys.ApplicationApiToken);
            if (!hasPushoverApplicationToken)
            {
                return false;
            }
            bool hasPushoverApplicationUserKey = !string.IsNullOrEmpty(pushoverApiKeys.UserKey);
            if (!hasPushoverApplicationUserKey)
            {
                return false;
            }
            bool isValidMessage = !string.IsNullOrEmpty(pushoverEvent.Message);
            if (!isValidMessage)
            {
                return false;
            }
            // The Pushover client is resolved per call from the service provider rather than held
            // in a Lazy like the other services.
            var pushoverApiClient = ServiceProvider.GetRequiredService<IPushoverApiClient>();
            // Sends with a fixed link and source name plus the option's priority, device, title
            // and sound. The client's boolean result is returned unchanged.
            bool result = await pushoverApiClient.SendMessageAsync(pushoverApiKeys.ApplicationApiToken, pushoverApiKeys.UserKey, pushoverEvent.Message, pushoverEvent.Priority, @"https://hconnect.example", "HConnect", pushoverEvent.Device, pushoverEvent.Title, pushoverEvent.Sound);
            return result;
        }

        private async Task<bool> ProcessIftttEvent(ICcuGateway gateway, ConfigurationIftttEventsOption iftttEvent)
        {
            // Only the presence of a matching key entry is checked; an empty ApiKey or event name
            // is passed straight to the client.
            ConfigurationIftttApiKeysOption iftttApiKeys = gateway.ClientConfiguration.ConfigurationIftttApiKeysOptions.FirstOrDefault((ConfigurationIftttApiKeysOption o) => o.Description.Equals(iftttEvent.IftttApiKey, StringComparison.OrdinalIgnoreCase));
            bool hasIftttApiKeys = !(iftttApiKeys == null);
            if (!hasIftttApiKeys)
            {
                return false;
            }
            var iftttApiClient = ServiceProvider.GetRequiredService<IIftttApiClient>();
            bool result = await iftttApiClient.TriggerEventAsync(iftttApiKeys.ApiKey, iftttEvent.IftttEventname, iftttEvent.EventParameter1, iftttEvent.EventParameter2, iftttEvent.EventParameter3);
            return result;
        }

        private async Task<bool> PossiblyProcessDoorbellEvent(ICcuGateway gateway, HomematicEvent homematicEvent, string knownOldValue)
        {
            // Doorbell options are keyed as "EventKey@DeviceAddress"; for example, an event with
            // key K from address A looks up "K@A". Events without a matching entry return false
            // without logging.
            if (gateway.ClientConfiguration.HasDoorbellEvents(out ConcurrentDictionary<string, ConfigurationDoorbellEventsOption> configurationDoorbellEventsOptions) && configurationDoorbellEventsOptions.TryGetValue(key: $"{homematicEvent.EventKey}@{homematicEvent.DeviceAddress}", out ConfigurationDoorbellEventsOption doorbellEvent))
            {
                Logger.LogInformation("[{DoorbellName}] Detected doorbell event source value update: {DatapointType}={DatapointValue} (Old value: {OldValue}/ChangeOnly: {ChangeOnly}/Compare: {CompareWith})", doorbellEvent.DoorbellName, doorbellEvent.DatapointType, homematicEvent.EventValue, knownOldValue, doorbellEvent.OnChangeOnly, doorbellEvent.DatapointValue);

                var doorbellEventValue = doorbellEvent.DatapointValue;
                // Change-only filtering needs a configured check value. With OnChangeOnly set but
                // DatapointValue empty, every matching event rings.
                bool compareWithDatapointCurrentValue = !string.IsNullOrEmpty(doorbellEventValue) && doorbellEvent.OnChangeOnly;
                var doorbellEventCheckValueConfigured = !string.IsNullOrEmpty(doorbellEventValue);
                if (doorbellEventCheckValueConfigured)
                {
                    // Null event values are compared as empty strings. With check value "true" and
                    // event value "1" under type "boolean", CompareValues maps "1" to True and the
                    // event passes.
                    if (!CompareValues(homematicEvent.EventValue ?? "", doorbellEventValue ?? "", homematicEvent.EventValueType))
                    {
                        Logger.LogInformation("[{DoorbellName}] Received event value does not match configured check value. Ignoring event...", doorbellEvent.DoorbellName);
                        return false;
                    }
                }

                // The old-value test runs only when an old value is known. A first event with no
                // stored state is therefore always sent.
                if ((compareWithDatapointCurrentValue && !string.IsNullOrEmpty(knownOldValue)) && compareWithDatapointCurrentValue)
                {
                    // Compares the old value with StatelistValue, not with EventValue, so the
                    // check uses the representation kept in the state list.
                    bool valueAlreadyReported = CompareValues(knownOldValue, homematicEvent.StatelistValue, homematicEvent.EventValueType);
                    if (valueAlreadyReported)
                    {
                        Logger.LogInformation("[{DoorbellName}] Received event value matches known old value. Configuration setup to process only changed values. Ignoring event...", doorbellEvent.DoorbellName);
                        return false;
                    }
                }

                // The doorbell id is the configured DoorbellId with a fixed prefix; for example,
                // DoorbellId 7 becomes "HCDESD_7".
                var doorbellEventId = $"HCDESD_{doorbellEvent.DoorbellId}";
                string userName = gateway.ClientConfiguration.Username;


                Logger.LogInformation("[{DoorbellName}] Sending doorbell event", doorbellEvent.DoorbellName);
                // The event is sent for the gateway's configured user, not for the username passed
                // to the other handlers.
                var doorbellResult = await gateway.SendDoorbellEventAsync(userName, null, doorbellEventId);
                if (doorbellResult.Status == AlexaEventGatewayStatus.Success)
                {
                    Logger.LogInformation("[{DoorbellName}] Successfully sent doorbell event", doorbellEvent.DoorbellName);
                }
                else
                {
                    Logger.LogWarning("[{DoorbellName}] Failed to send doorbell event", doorbellEvent.DoorbellName);
                }
                // true means a send was attempted; a non-success status is only logged as a
                // warning.
                return true;
            }
            return false;
        }

        private async Task<bool> PossiblyProcessHomematicEvent(ICcuGateway gateway, HomematicEvent homematicEvent, string username, string oldValue)
        {
            try
            {
                bool result = false;
                // Returns false early when the gateway has no configuration or an empty list, so
                // none of the dependent IFTTT, Pushover or SMS dispatch happens.
                if ((gateway.ClientConfiguration?.ConfigurationHomematicEventsOptions == null) || (!gateway.ClientConfiguration.ConfigurationHomematicEventsOptions.Any()))
                {
                    return false;
                }
                var configuredEvents = ConfiguredHomematicEvents(gateway, homematicEvent);
                foreach (var configuredEvent in configuredEvents)
                {
                    // For all events the value type is set for interface datapoint. For virtual remote events of
                    // devices there is no value type (no !interface_did!) set at the remote key datapoint, which results
                    // in 'Empty' event value type. Normally we should not care about the type, because HomematicEvent.EventValue
                    // returns always a string, even if the underlying homematic event value type is a different one. In this situation
                    // we need a check by datapoint at least, because the value type of datapoint can not be used to check the event value type
                    // (report event if type is defined, but empty)

                    // In addition to the type check, we can match the specified value with the received value.
                    // We can for instance only forward the event if a value 'true' is sent, but not if a value of 'false' is sent.
                    // This allows us to use the 'on/off' event of homematic paired remote control virtual key in order to use it
                    // for triggers.

                    // Additionally to the specified value, we can match the old value with the received value.
                    // If we for instance process all window switch events, we are only interested
                    // in the situation
                    // - if window switch state value changed from 'window closed' to 'window open'
                    // - if window switch state value changed from 'window open' to 'window closed'.
                    // All other event values, where the old value is the same as the new value, are not relevant for us.
                    // If we would send all events, there would be 2 'signaling' events from homematic (CLOSED or OPEN state)
                    // and in an automation you would have to compare the values with a variable like 'CurrentWindowState'.
                    var eventValue = homematicEvent.EventValue;
                    string valueToMatch = configuredEvent.ParameterValue;
                    // "#" accepts any event value. Any other value must equal EventValue ignoring
                    // case; for example, a configured "true" forwards "TRUE" but drops "false".
                    if (valueToMatch.Equals("#") || valueToMatch.Equals(eventValue, StringComparison.OrdinalIgnoreCase))
                    {
                        configuredEvent.Log(Logger, LogLevel.Debug);
                        // If there is an old event value, we only want to process the event, if the 'on change' (i.e. for buttons viz. having the same value twice)
                        // value is set or the old event value is different. This means, the value of the datapoint has actually changed either due to
                        // a debounce event (mostly with window switches) or due to having non-913 perfect functioning devices
                        // which sometimes do not trigger the same value twice, which also means, that the number of events which are handled will almost close to the
                        // number of events which are sent from CCU.
                        // However, we want to aggregate multiple events, which would trigger the same action (i.e. more than one 'open' event when
                        // window switch is configured for 'open' which is basically not possible from an end user perspective), see: GetLastBatch
                        // and cancel events, which actually represent the same event values (i.e. window switch).
                        if ((oldValue != null))
                        {
                            // With EventOnChangeValueOnly set, an event whose state-list value
                            // equals the stored old value is skipped; for example, old "1" and new
                            // "true" as boolean count as equal.
                            if ((configuredEvent.EventOnChangeValueOnly && CompareValues(oldValue, homematicEvent.StatelistValue, homematicEvent.EventValueType)))
                            {
                                Logger.LogTrace("Old value of {OldValue} has not changed. Ignoring event", oldValue);
                                continue;
                                // The old value is still the same. Do not process this event (see above),
                                // because we are not interested in a event like this.
                            }
                            Logger.LogTrace("Old value of {OldValue} changed to {HomematicEventStatelistValue}. Processing event", oldValue, homematicEvent.StatelistValue);
                        }
                        // If there is no old event value, we want to process the event, because we do not know anything about the state.
                        else
                        {
                            Logger.LogTrace("There is no old value for this event. Processing event");
                        }

                        // The configured channel name and event name overwrite those on the shared
                        // event object. The overwrite happens before ProcessHomematicEvent sends
                        // it, and the name then selects the IFTTT, Pushover and SMS options.
                        homematicEvent.Channelname = configuredEvent.Channelname;
                        homematicEvent.Eventname = configuredEvent.Eventname;
                        var homematicEventname = configuredEvent.Eventname;
                        var configuredIftttEvents = ConfiguredIftttEvents(gateway, homematicEventname).ToList();
                        var configuredPushoverEvents = ConfiguredPushoverEvents(gateway, homematicEventname).ToList();
                        var configuredSmsEvents = ConfiguredSmsEvents(gateway, homematicEventname).ToList();
                        // The backend report is always queued first. The notification tasks start
                        // as they are created, so all sends run concurrently before the WhenAll.
                        List<Task<bool>> messages = new List<Task<bool>>() { ProcessHomematicEvent(homematicEvent, username) };
                        if (configuredIftttEvents.Any())
                        {
                            messages
                                .AddRange(configuredIftttEvents.Select(configuredIftttEvent => ProcessIftttEvent(gateway, configuredIftttEvent)).ToList());
                        }
                        if (configuredPushoverEvents.Any())
                        {
                            messages
                                .AddRange(configuredPushoverEvents.Select(configuredPushoverEvent => ProcessPushoverEvent(gateway, configuredPushoverEvent)).ToList());
                        }
                        if (configuredSmsEvents.Any())
                        {
                            messages
                                .AddRange(configuredSmsEvents.Select(configuredSmsEvent => ProcessSmsEvent(gateway, homematicEvent, configuredSmsEvent, username)).ToList());
                        }
                        if (messages.Any())
                        {
                            // result becomes true once any send for any matching configured event
                            // succeeds, and stays true across later iterations of the loop.
                            bool[] results = await Task.WhenAll(messages);
                            var resultList = results.ToList();
                            result = (result || resultList.Any((bool f) => f));
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // Also catches exceptions rethrown by Task.WhenAll from a faulted notification
                // task, so the caller always gets a completed task.
                Logger.LogError(new EventId(1, null), e, "Unable to ProcessHomematicEvent");
                return false;
            }
        }

        private async Task ProcessConfigurationEvent(bool debugEnabled, ICcuGateway gateway, HomematicEvent homematicEvent, string username, string oldValue)
        {
            // A "PONG" key marks a keep-alive reply, which is passed to the interface's RpcClient
            // before normal processing continues.
            if ("PONG".Equals(homematicEvent.EventKey, StringComparison.OrdinalIgnoreCase))
            {
                bool isValidIdentifier = !(string.IsNullOrEmpty(homematicEvent.EventValue)) && homematicEvent.EventValue.StartsWith("HConnect.", StringComparison.OrdinalIgnoreCase);
                // A PONG whose value lacks the "HConnect." prefix, or whose interface has no
                // client, ends processing here. None of the three handlers below run for it.
                if (!isValidIdentifier || !RpcClientInstanceManager.RpcClientOfInterface(homematicEvent.InterfaceIdentifier, out RpcClient client))
                {
                    return;
                }
                client.ReceivedPong();
            }
            // Each async method runs synchronously until its first await before the next one
            // starts. The watched-channel path sets Channelname before
            // PossiblyProcessHomematicEvent may overwrite it on the same event object.
            var possiblyProcessCurrentlyWatchingEvent = PossiblyProcessCurrentlyWatchingEvent(debugEnabled, gateway, homematicEvent, username);
            var possiblyProcessHomematicEvent = PossiblyProcessHomematicEvent(gateway, homematicEvent, username, oldValue);
            var possiblyProcessDoorbellEvent = PossiblyProcessDoorbellEvent(gateway, homematicEvent, oldValue);

            // The three boolean results are discarded; the handlers catch their own failures, so
            // this await is only for completion.
            await Task.WhenAll(possiblyProcessCurrentlyWatchingEvent, possiblyProcessHomematicEvent, possiblyProcessDoorbellEvent);
        }

        /// <summary>
        /// Compares two datapoint values by type. Two empty values are equal; one empty and one not
        /// are unequal. Unparsable values under a typed comparison are unequal.
        /// </summary>
        private bool CompareValues(string value1, string value2, string valueType)
        {
            if (string.IsNullOrEmpty(value1))
            {
                return string.IsNullOrEmpty(value2);
            }
            if (string.IsNullOrEmpty(value2))
            {
                return false;
            }
            switch (valueType)
            {
                case "double":
                    // Dots are replaced by commas before parsing, so parsing relies on the current
                    // culture's number format; for example, "21.5" is parsed as "21,5".
                    if (!double.TryParse(value1.Replace('.', ','), out double valueDbl1))
                    {
                        return false;
                    }
                    if (!double.TryParse(value2.Replace('.', ','), out double valueDbl2))
                    {
                        return false;
                    }
                    return (valueDbl1 == valueDbl2);
                case "i4":
                // "i4" and "int" are both compared as 32-bit integers, so "07" equals "7".
                case "int":
                    if (!int.TryParse(value1, out int valueInt1))
                    {
                        return false;
                    }
                    if (!int.TryParse(value2, out int valueInt2))
                    {
                        return false;
                    }
                    return (valueInt1 == valueInt2);
                case "boolean":
                    // "1" and "0" are mapped to True and False before bool.TryParse; for example,
                    // value1 "1" and value2 "true" compare as equal. Other strings such as "yes"
                    // make the comparison false.
                    if (string.Equals("1", value1)) value1 = bool.TrueString;
                    if (string.Equals("0", value1)) value1 = bool.FalseString;
                    if (!bool.TryParse(value1, out bool valueBool1))
                    {
                        return false;
                    }
                    if (string.Equals("1", value2)) value2 = bool.TrueString;
                    if (string.Equals("0", value2)) value2 = bool.FalseString;
                    if (!bool.TryParse(value2, out bool valueBool2))
                    {
                        return false;
                    }
                    return (valueBool1 == valueBool2);
                default:
                    // Unknown or empty types, such as values of virtual remote keys, fall back to
                    // a case-insensitive string comparison.
                    return value1.Equals(value2, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Handles events's
        /// </summary>
        /// <param name="eventsToHandle"></param>
        protected async Task<int> HandleEvents(List<HomematicEvent> eventsToHandle)
        {
            // Counts events that reach the device reporting stage; ignored, skipped and unroutable
            // events are not counted.
            int processedEvents = 0;
            if (!eventsToHandle.Any())
            {
                return processedEvents;
            }

            foreach (var eventToHandle in eventsToHandle)
            {
                // Every event gets a start stamp, even those later dropped because no client or
                // gateway is available.
                eventToHandle.SourceDocument.RB_HandledBeginAt = DateTime.UtcNow;
            }

            // Maps each distinct interface to its RpcClient, or to null when none is found, so the
            // client lookup runs once per interface rather than once per event.
            var interfaceIdentifiers =
                eventsToHandle
                .Select(e => e.InterfaceIdentifier)
                .Distinct()
                .Select(e => new
                {
                    InterfaceIdentifier = e,
                    XmlRpcClient = RpcClientInstanceManager.RpcClientOfInterface(e, out RpcClient client) ? client : null
                })
                .ToDictionary(e => e.InterfaceIdentifier, e => e.XmlRpcClient);

            foreach (var groupedEventByInterfaceIdentifier in eventsToHandle.GroupBy(e => e.InterfaceIdentifier))
            {
                var interfaceIdentifier = groupedEventByInterfaceIdentifier.Key;
                var eventsOfInterface = groupedEventByInterfaceIdentifier.ToList();

                // A group is dropped when its client is missing, null or not initialized, or when
                // no gateway is registered for the client's username. Its events get no handled
                // stamp.
                if (!interfaceIdentifiers.TryGetValue(interfaceIdentifier, out RpcClient eventInterfaceClient) ||
                        eventInterfaceClient == null ||
                        !eventInterfaceClient.Initialized ||
                        !ClientDirectory.TryGetGateway(eventInterfaceClient.Username, out ICcuGateway currentGateway) ||
                        currentGateway == null)
                {
                    // The warning is written only when debug is enabled for at least one device
                    // address in the group.
                    if (eventsOfInterface.Any(e => DebugSettings.EnabledFor(e.DeviceAddress)))
                    {
                        Logger.LogWarning("The following events are ignored because a) there is no initialized xmlrpc client available or b) the gateway of the user is not available:{NewLine}{Ignored}", Environment.NewLine, string.Join(Environment.NewLine, eventsOfInterface.Select(e => e.ToString())));
                    }
                    continue;
                }
                var username = currentGateway.ClientConfiguration.Username;

                // Without a device state list, neither old values nor updates are possible, so the
                // whole group is skipped silently.
                var stateList = currentGateway.DeviceStateList;
                if (stateList == null)
                {
                    continue;
                }
                foreach (var eventOfInterface in eventsOfInterface)
                {
                    // Debug can be enabled per user or per device address. debugLogger is null
                    // otherwise, which turns all the debug lines below into no-ops.
                    var debugEnabled = DebugSettings.EnabledForUserOrChannel(username, eventOfInterface.DeviceAddress);
                    var debugLogger = debugEnabled ? Logger : null;
                    var eventDeviceAddress = eventOfInterface.DeviceAddress;
                    var eventKey = eventOfInterface.EventKey;
                    var eventValue = eventOfInterface.EventValue;
                    var eventValueType = eventOfInterface.EventValueType;

                    debugLogger?.LogDebug("EVTQ >>> Handling event '{Key}@{Address}=[{ValueType}]{Value}'", eventKey, eventDeviceAddress, eventValueType, eventValue);

                    // The old value is read before ProcessConfigurationEvent and
                    // UpdateDatapointValue, so the change-only comparisons get the value held
                    // before this event is stored.
                    var oldValue = stateList.GetDatapointValue(username, eventDeviceAddress, eventKey);
                    debugLogger?.LogDebug("EVTQ >>> Got old value '{OldValue}' of datapoint for event '{EventKey}' of device '{Device}'", oldValue, eventKey, eventDeviceAddress);

                    // Process some configured stuff
                    await ProcessConfigurationEvent(debugEnabled, currentGateway, eventOfInterface, eventInterfaceClient.Username, oldValue);

                    // Update received datapoint value from homematic to reflect the latest changes, so
                    // we have always up to date information about devices and associated changed datapoint values.
                    //
                    // Remind: In Alexa world, we report the latest state for a device.
                    // Homematic gives us the changes of datapoints for the devices, but also update the datapoints on update!
                    // And we have to collect and consolidate these datapoints into one big 'model'.
                    //
                    // Knowing the latest datapoint value for a specific device is mandatory, because we need to up to send always
                    // all datapoints to alexa which we have recognized for a specific device, otherwise
                    // Alexa would transform missing datapoint values to invalid (offline) values.
                    var updatedValue = stateList.UpdateDatapointValue(username, eventOfInterface);

                    // Ignored events still update the state list above and still run the
                    // configured handlers; only Alexa reporting is skipped.
                    if (eventOfInterface.IsIgnoredEvent)
                    {
                        debugLogger?.LogDebug("EVTQ >>> Event is ignored. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                        eventOfInterface.SourceDocument.Ignored = true;
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                        continue;
                    }

                    // Add the event to the client manager (so the client, which is holding the information about the device is up to date)
                    if (!eventInterfaceClient.AddDeviceEventValue(eventDeviceAddress, eventKey, eventValue))
                    {
                        debugLogger?.LogDebug("EVTQ >>> Device event value was not added. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                        eventOfInterface.SourceDocument.Skipped = true;
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                        continue;
                    }

                    // The client of the event has initialized the device (see CcuGateway.DeviceList, which holds the list of all devices and is initialized by clients, if they are initialized)
                    if (!RpcClientInstanceManager.RpcClientOfInterface(eventOfInterface.InterfaceIdentifier, out RpcClient device))
                    {
                        // The client is looked up again by interface here, separate from the one
                        // resolved for the group; its Username selects the reportable device.
                        debugLogger?.LogDebug("EVTQ >>> No initialized rpc interface found. Skip event: '{EventKey}' of device '{Device}' for interface '{Identifier}'", eventKey, eventDeviceAddress, eventOfInterface.InterfaceIdentifier);
                        eventOfInterface.SourceDocument.Skipped = true;
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                        continue;
                    }

                    // GetReportableDevice returns a pair: Item1 holds the Alexa devices to report,
                    // and Item2 the gateway used to compute their values.
                    var deviceUsername = device.Username;
                    var reportableDevice = eventOfInterface.GetReportableDevice(ClientDirectory, deviceUsername);
                    if (reportableDevice == null)
                    {
                        debugLogger?.LogDebug("EVTQ >>> No reportable device found. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                        eventOfInterface.SourceDocument.Skipped = true;
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                        continue;
                    }

                    // An empty device list is treated like a missing one: the event is flagged as
                    // skipped and stamped.
                    if (!reportableDevice.Item1.Any())
                    {
                        debugLogger?.LogDebug("EVTQ >>> Reportable device is empty. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                        eventOfInterface.SourceDocument.Skipped = true;
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                        continue;
                    }

                    // The gateway from the reportable device is passed to
                    // ReportNewValuesAfterAction; currentGateway is still used for the state list.
                    var gateway = reportableDevice.Item2;

                    // Shared by all devices of this event and passed to each
                    // ReportNewValuesAfterAction call; it is keyed by int and holds string values.
                    Dictionary<int, string> knownIseValues = new Dictionary<int, string>();

                    foreach (var alexaSmartHomeDevice in reportableDevice.Item1)
                    {
                        // The use of heater boost virtual devices is not allowed to make any problems in prio (see HomematicEvent.IsHeaterBoostDevice).
                        if (alexaSmartHomeDevice.IsHeaterBoostDevice)
                        {
                            // A heater boost device is skipped and the event is flagged as
                            // skipped, but the loop goes on to the other devices and the event is
                            // still counted.
                            debugLogger?.LogDebug("EVTQ >>> No event processing for heater boost devices. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                            eventOfInterface.SourceDocument.Skipped = true;
                            eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                            continue;
                        }

                        var applianceId = alexaSmartHomeDevice.ApplianceId;
                        var logProperties = string.Empty;

                        // Builds the properties to report for this device from the event and the
                        // value just stored in the state list.
                        IEnumerable<ReportProperty> actuatorUpdateProperties = await alexaSmartHomeDevice.ReportNewValuesAfterAction(HomematicDeviceActionRequestEnum.ProActivelyReport, eventOfInterface, Logger, gateway, updatedValue, knownIseValues);
                        var reportProperties = actuatorUpdateProperties.ToList();
                        if (!reportProperties.Any())
                        {
                            debugLogger?.LogDebug("EVTQ >>> No reportable properties found. Skip event: '{EventKey}' of device '{Device}'", eventKey, eventDeviceAddress);
                            eventOfInterface.SourceDocument.Skipped = true;
                            eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                            continue;
                        }

                        var changedProperties = new List<AlexaResponseReportProperties>();
                        foreach (var value in reportProperties)
                        {
                            // Each property is stamped with the current UTC time as seconds
                            // precision plus ".00Z" and zero uncertainty; the namespace comes from
                            // the property's Alexa interface.
                            changedProperties
                                .Add(new AlexaResponseReportProperties
                                {
                                    PropertyNamespace = ((Enum)value.AlexaInterface).AlexaApiValue(),
                                    PropertyName = value.PropertyName,
                                    PropertyValue = value.ValueToReport,
                                    TimeOfSample = $"{DateTime.UtcNow:s}.00Z",
                                    UncertaintyInMilliseconds = 0,
                                    Instance = value.Instance
                                });
                            // Builds a log line of name=value pairs joined by ", "; for example,
                            // two properties give "a=1, b=2".
                            logProperties = string.IsNullOrEmpty(logProperties) ? $"{value.PropertyName}={value.ValueToReport}" : $"{logProperties}, {value.PropertyName}={value.ValueToReport}";
                        }

                        // Every account connected to the client's user receives its own event.
                        // With no connected accounts, nothing is sent, but the event is still
                        // stamped and counted.
                        var accountIds = AlexaEventGateway.ConnectedAccountIdsOfEventReceiver(eventInterfaceClient.Username);
                        foreach (var accountId in accountIds)
                        {
                            // Each event is a ProactiveState report with a PhysicalInteraction
                            // cause. Its context always claims EndpointHealth connectivity "OK",
                            // and its payload carries the changed properties.
                            var alexaEvent = ServiceProvider.NewAlexaGatewayEvent(AlexaEventGatewayEventType.ProactiveState).
                                For(eventInterfaceClient.Username, accountId).
                                OfApplianceId(applianceId).
                                WithContext(
                                    new List<AlexaResponseReportProperties>
                                    {
                                            new AlexaResponseReportProperties
                                            {
                                                PropertyNamespace = AlexaSmartHomeInterface.EndpointHealth.AlexaApiValue(),
                                                PropertyName = "connectivity",
                                                PropertyValue = "OK",
                                                TimeOfSample = $"{DateTime.UtcNow:s}.00Z",
                                                UncertaintyInMilliseconds = 0
                                            }
                                    }
                                ).
                                WithPayload(AlexaEventCauseType.PhysicalInteraction, changedProperties);

                            // Sends are awaited one by one per account. Only a successful send is
                            // logged, at Debug when debug is enabled and at Trace otherwise.
                            var reportResponse = await AlexaEventGateway.SendEventAsync(false, alexaEvent, null, false, null, null);
                            if (reportResponse.Status == AlexaEventGatewayStatus.Success)
                            {
                                Logger.Log(debugEnabled ? LogLevel.Debug : LogLevel.Trace, "Sent event [{AlexaEventEventType}!PHYSICAL_INTERACTION] {ApplianceId}@{AlexaEventReceiver}: {LogProperties}", alexaEvent.EventType, applianceId, alexaEvent.Receiver, logProperties);
                            }
                        }
                        // Stamped once per device that had properties, so with several devices the
                        // last stamp wins.
                        eventOfInterface.SourceDocument.RC_HandledAt = DateTime.UtcNow;
                    }
                    // Incremented for every event that got this far, whether or not any Alexa
                    // event was actually sent.
                    processedEvents++;
                }
                eventInterfaceClient = null;
                currentGateway = null;
            }
            // The total counts events across all groups; events in skipped groups contribute
            // nothing.
            return processedEvents;
        }

    }
}
