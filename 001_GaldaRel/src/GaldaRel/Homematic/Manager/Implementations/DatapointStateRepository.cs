/*
 * Caches one user's datapoint values from a state list in two dictionaries: one keyed by ise id
 * and one keyed by a shortened datapoint name. Each entry in the name dictionary carries the ise
 * id it links to. Initialize fills both dictionaries. Events update the name entry with the
 * type-converted event value and the ise-id entry with the event's state-list value. All public
 * reads and writes go through _syncRoot. IsOutdated lets callers decide when to reload.
 */
using GaldaRel.Controllers;
using GaldaRel.Homematic.Enums;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.Models;
using GaldaRel.XmlRpc;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace GaldaRel.Homematic.Manager.Implementations
{
    [AutoRegisterTransient(typeof(IDatapointStateRepository))]
    public class DatapointStateRepository : BaseDiServiceLoggable, IDatapointStateRepository
    {
        private GatewayDebugSettings DebugSettings { get; set; }

        private string Username { get; set; }

        private bool IsInitialized { get; set; }

        /// <summary>
        /// Entries are separate objects from those in DatapointValuesByDatapointName, so each
        /// update path writes each dictionary on its own.
        /// </summary>
        private Dictionary<string, ValueStateResponseValues> DatapointValuesByIseId { get; set; }

        private Dictionary<string, ValueStateResponseValues> DatapointValuesByDatapointName { get; set; }

        private DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Guards both dictionaries. Initialize replaces them and events mutate them, possibly from
        /// different threads.
        /// </summary>
        private readonly object _syncRoot = new object();

        public DatapointStateRepository(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            DatapointValuesByDatapointName = new Dictionary<string, ValueStateResponseValues>();
            DatapointValuesByIseId = new Dictionary<string, ValueStateResponseValues>();
            DebugSettings = GaldaRel.XmlRpc.DebugSettings.ForGateway();
        }

        /// <summary>
        /// Drops the first dot-separated segment, and without the postfix also everything from the
        /// next dot on. "A.B.C" becomes "B.C" or "B". A name without a dot is returned unchanged.
        /// "A.B" without postfix throws, because Substring gets length −1.
        /// </summary>
        private static string CleanDatapointName(string completeDatapointName, bool leaveDatapointPostfix)
        {
            if (!completeDatapointName.Contains('.'))
                return completeDatapointName;

            var cleanedFromSrcdev = completeDatapointName[(completeDatapointName.IndexOf('.') + 1)..];
            return leaveDatapointPostfix ? cleanedFromSrcdev : cleanedFromSrcdev.Substring(0, cleanedFromSrcdev.IndexOf('.'));

        }

        /// <summary>
        /// The first occurrence of an ise id wins and duplicates are skipped. The 1/0 result is
        /// summed for the trace log.
        /// </summary>
        private int AddStateByIseId(string iseId, string value, string valueType)
        {
            if (DatapointValuesByIseId.ContainsKey(iseId))
                return 0;

            var datapointObject = new ValueStateResponseValues(iseId, valueType, value);
            DatapointValuesByIseId.Add(iseId, datapointObject);
            return 1;
        }

        private int AddStateByDatapointName(string iseId, string statelistDatapointName, string statelistDatapointValue, string statelistDatapointValueType)
        {
            var name = CleanDatapointName(statelistDatapointName, true);
            if (DatapointValuesByDatapointName.ContainsKey(name))
                return 0;

            // The key is the shortened name, but the stored object keeps the full name and records
            // the ise id so that event updates can reach the ise-id entry.
            var datapointObject = new ValueStateResponseValues(statelistDatapointName, statelistDatapointValueType, statelistDatapointValue)
            {
                RealIseId = iseId
            };
            DatapointValuesByDatapointName.Add(name, datapointObject);
            return 1;
        }

        private void InitializeRepository(StateList currentStatelist)
        {
            var allAdded = 0;
            var correctionsByIseIdCount = 0;
            var correctionsByDatapointNameCount = 0;

            // Only datapoints whose Type names a PersistedDeviceChannelDatapointType member are
            // cached. Others are ignored for lookups and updates.
            var allDatapoints = currentStatelist.Devices.SelectMany(statelistDevice => statelistDevice.Channels.SelectMany(statelistDeviceChannel => statelistDeviceChannel.Datapoints.Where(dp => Enum.TryParse<PersistedDeviceChannelDatapointType>(dp.Type, out var value))))
                 .ToList();
            foreach (var statelistDatapoint in allDatapoints)
            {
                allAdded++;
                correctionsByIseIdCount += AddStateByIseId(statelistDatapoint.IseId, statelistDatapoint.Value, statelistDatapoint.ValueType);
                correctionsByDatapointNameCount += AddStateByDatapointName(statelistDatapoint.IseId, statelistDatapoint.Name, statelistDatapoint.Value, statelistDatapoint.ValueType);
            }

            Logger.LogTrace("Successfully initialized datapoint repository of user '{User}'. #{AddedByIseCount} values added by IseId, #{AddedByNameCount} values added by DatapointName of total #{Total}", Username, correctionsByIseIdCount, correctionsByDatapointNameCount, allAdded);
            // Marks the repository fresh for IsOutdated. These two lines are skipped if an
            // exception occurs earlier.
            LastUpdated = DateTime.UtcNow;
            IsInitialized = true;
        }

        private void UpdateValue(string iseId, string value)
        {
            if (DatapointValuesByIseId.TryGetValue(iseId, out var datapointObject))
                datapointObject.Value = value;
            else
                Logger.LogError("UpdateValue failed. IseId not found {IseId}", iseId);
        }

        /// <summary>
        /// Normalises the incoming text by the entry's value type before storing it. The debug flag
        /// only raises the log level from Trace to Debug.
        /// </summary>
        private void UpdateDatapointObject(ValueStateResponseValues datapointObject, string value, string datapointNameToLog, bool debug)
        {
            var logLevel = debug ? LogLevel.Debug : LogLevel.Trace;
            var parseSuccess = true;
            var stringValue = string.Empty;

            switch (datapointObject.ValueType)
            {
                case StateValueType.String:
                    datapointObject.Value = value;
                    Logger.Log(logLevel, "Updated Datapoint (string) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
                case StateValueType.Boolean:
                    // Text other than "true"/"false" is read numerically: "0" becomes "False" and
                    // anything else becomes "True".
                    if (!bool.TryParse(value, out var boolValue))
                        datapointObject.Value = (value != "0").ToString();
                    else
                        datapointObject.Value = value;
                    Logger.Log(logLevel, "Updated Datapoint (bool) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
                case StateValueType.Double:
                    // Dots become commas so that de-DE parsing accepts "21.5" as 21,5. The value
                    // is then stored invariantly as "21.5". If parsing fails, the raw input is
                    // stored.
                    stringValue = value.Replace('.', ',');
                    parseSuccess = double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("de-DE"), out double doubleValue);
                    datapointObject.Value = parseSuccess ? doubleValue.ToString(CultureInfo.InvariantCulture) : value;
                    Logger.Log(logLevel, "Updated Datapoint (double) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
                case StateValueType.Integer:
                    datapointObject.Value = value;
                    Logger.Log(logLevel, "Updated Datapoint (int) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
                case StateValueType.DateTime:
                    datapointObject.Value = value;
                    Logger.Log(logLevel, "Updated Datapoint (datetime) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
                default:
                    datapointObject.Value = value;
                    Logger.Log(logLevel, "Updated Datapoint (asis) {DatapointName} = {DatapointObjectValue}", datapointNameToLog, datapointObject.Value);
                    break;
            }
        }

        public bool IsOutdated()
        {
            // The upper bound is exclusive, so each call draws a threshold between 620 and 839
            // seconds. The answer for the same repository can therefore differ between calls. A
            // repository that never finished initialising is always outdated.
            var randomDelay = RandomNumberGenerator.GetInt32(20, 240);
            var isOut = LastUpdated == null || LastUpdated + TimeSpan.FromSeconds(600 + randomDelay) < DateTime.UtcNow;

            if (isOut)
                Logger.LogTrace("Datapoint state repository of user '{User}' is outdated", Username);

            return isOut;
        }

        public IDatapointStateRepository ForUser(string username)
        {
            // The user name is fixed once the repository is initialised. The same instance is
            // returned, so the call can be chained.
            if (!IsInitialized)
                Username = username;
            return this;
        }

        public string GetValue(string iseId)
        {
            lock (_syncRoot)
            {
                return !DatapointValuesByIseId.TryGetValue(iseId, out var datapoint) ? null : datapoint.Value;
            }
        }

        public void Initialize(StateList currentStatelist)
        {
            try
            {
                // Repeated calls start from empty dictionaries, so datapoints that are missing
                // from the new state list disappear.
                lock (_syncRoot)
                {
                    if (IsInitialized)
                    {
                        Logger.LogTrace("Initializing an already existing repository for user '{User}'. Removing old values before", Username);
                        DatapointValuesByDatapointName = new Dictionary<string, ValueStateResponseValues>();
                        DatapointValuesByIseId = new Dictionary<string, ValueStateResponseValues>();
                    }
                    InitializeRepository(currentStatelist);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. The repository may keep partly filled
                // dictionaries, and on a first failure it stays uninitialised.
                Logger.LogError(ex, "Unable to initialize state repository of user '{User}'. An error occurred", Username);
            }
        }

        public string UpdateDatapointValue(string datapointIseId, string value)
        {
            if (string.IsNullOrEmpty(datapointIseId) || string.IsNullOrEmpty(value))
                return null;

            lock (_syncRoot)
            {
                // An unknown id returns the value without storing it.
                if (!DatapointValuesByIseId.TryGetValue(datapointIseId, out var datapointObject))
                    return value;

                UpdateValue(datapointIseId, value);
                // Both steps act on the same ise-id entry, so the type-converted value replaces
                // the raw one. The name-keyed entry is not changed.
                UpdateDatapointObject(datapointObject, value, "DpOfIseId:" + datapointIseId, false);

                return value;
            }
        }

        public string UpdateDatapointValue(HomematicEvent homematicEvent)
        {
            // Returns null for a missing event or an empty event value. When the event key is not
            // a persisted datapoint type, it returns the event's state-list value unchanged.
            if (string.IsNullOrEmpty(homematicEvent?.EventValue))
                return null;

            var eventKey = homematicEvent.EventKey;
            var statelistValue = homematicEvent.StatelistValue;

            if (!Enum.TryParse<PersistedDeviceChannelDatapointType>(eventKey, out var _))
                return statelistValue;

            // Get DatapointName
            var deviceAddress = homematicEvent.DeviceAddress;
            // Builds the same key form that AddStateByDatapointName uses. For example, address
            // "A.B.C" with key STATE becomes "B.STATE", matching a state-list name "A.B.STATE".
            var compositeDatapointName = CleanDatapointName(deviceAddress, false);
            compositeDatapointName = compositeDatapointName + "." + eventKey;

            // Eventvalue
            var eventValue = homematicEvent.EventValue;

            var debugEntity = DebugSettings.EnabledFor(deviceAddress);
            lock (_syncRoot)
            {
                if (!DatapointValuesByDatapointName.TryGetValue(compositeDatapointName, out var datapointObject))
                {
                    if (debugEntity)
                        Logger.LogDebug("Update Datapoint failed. Datapoint not found {DatapointName}", compositeDatapointName);
                    else
                        Logger.LogTrace("Update Datapoint failed. Datapoint not found {DatapointName}", compositeDatapointName);
                    return statelistValue;
                }

                // The ise-id entry gets the state-list value as given. The name entry gets the
                // event value converted by type.
                UpdateValue(datapointObject.RealIseId, statelistValue);
                UpdateDatapointObject(datapointObject, eventValue, compositeDatapointName, debugEntity);
            }

            return statelistValue;
        }

        public string GetDatapointValue(string statelistDatapointName, string datapointPostfix)
        {
            // For example, "A.B.OLD" with postfix "NEW" looks up "B.NEW". Unknown names return
            // null.
            var name = CleanDatapointName(statelistDatapointName, false);
            name = name + "." + datapointPostfix;
            lock (_syncRoot)
            {
                return !DatapointValuesByDatapointName.TryGetValue(name, out var datapointObject) ? null : datapointObject.Value;
            }
        }
    }
}
