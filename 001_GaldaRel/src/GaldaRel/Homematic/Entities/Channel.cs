/*
 * Models one channel of a device: a back-reference to its Device, from which the device name and
 * type strings are read on each access, plus the channel's own settings and its datapoints. When
 * Rooms is set during initialization, entries prefixed "Scope:" are split out into the
 * case-insensitive Scopes set and the rest are kept as rooms. DatapointsOfType filters the
 * datapoint list by type and tolerates an unset list.
 */
using AlexaNetLibrary.Entities.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models.Configuration;
using HConnectNetCoreLibrary.Extensions;
using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities;

public class Channel : InvalidateableObjectBase {

   #region Construction

   public Channel(Device device) {
      Device = device;
   }

   #endregion Construction


   #region Properties

   public Device Device { get; set; }
   public string Name { get; set; }
   public string Originalname { get; set; }
   /// <summary>
   /// Devicename, DeviceType and GeneralDeviceType are read through Device each time they are
   /// accessed, so they throw if Device is null.
   /// </summary>
   public string Devicename { get { return Device.Name; } }

   public string DeviceType { get { return Device.DeviceType.ToRepresentation(); } }

   public string GeneralDeviceType { get { return Device.DevicePropertyInfo.PropertyAttribute.Name; } }

   public int IseId { get; set; }
   public bool Visible { get; set; }
   public bool Operate { get; set; }
   public DeviceChannelTypeEnum Type { get; set; }
   public string Address { get; set; }
   public DeviceChannelDirectionEnum Direction { get; set; }
   public int ParentDevice { get; set; }
   public int Index { get; set; }
   public int GroupPartner { get; set; }
   public bool AesAvailable { get; set; }
   public DeviceChannelTransmissionModeEnum TransmissionMode { get; set; }
   public bool ReadyConfig { get; set; }

   /// <summary>
   /// Kept out of JSON serialization.
   /// </summary>
   [JsonIgnore]
   public List<Datapoint> Datapoints { get; set; }

   private readonly List<string> _rooms = new();

   public List<string> Rooms {
      get {
         return _rooms;
      }
      init {
         // With null, Rooms stays an empty list and Scopes stays an empty set.
         if (value == null) {
            return;
         }

         // The prefix match ignores case. Except also removes duplicate room names. Example:
         // ["Kitchen", "Kitchen", "scope: Lights "] gives Rooms ["Kitchen"] and Scopes {"Lights"}.
         var newScopes = value.Where(v => v.StartsWith("Scope:", StringComparison.OrdinalIgnoreCase)).ToList();
         _rooms = value.Except(newScopes).ToList();

         // Every "Scope:" occurrence is removed, ignoring case, before trimming, and the resulting
         // set compares names without regard to case.
         Scopes = newScopes.Select(i => i.Replace("Scope:", "", StringComparison.OrdinalIgnoreCase).Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
      }
   }

   /// <summary>
   /// Only the Rooms init accessor replaces this set.
   /// </summary>
   public HashSet<string> Scopes { get; private set; } = new(StringComparer.OrdinalIgnoreCase);

   public List<string> Trades { get; set; }
   public IEnumerable<CustomCommandSequence> CustomCommandSequences { get; set; }
   public bool IgnoreChannel { get; set; }
   public bool RemovedChannel { get; set; }
   public bool ManuallyDeactivated { get; set; }
   #endregion Properties


   #region Methods
   /// <summary>
   /// Returns an empty sequence when Datapoints is null or when no types are passed.
   /// </summary>
   public IEnumerable<Datapoint> DatapointsOfType(params DeviceChannelDatapointType[] datapointTypes) {
      return Datapoints?.Where(dp => datapointTypes.Contains(dp.Type)) ?? Enumerable.Empty<Datapoint>();
   }

   /// <summary>
   /// Returns null if Name was never set.
   /// </summary>
   public override string ToString() {
      return Name;
   }
   #endregion Methods

}
