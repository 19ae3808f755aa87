/*
 * Models one datapoint of a channel: its type, value as a string with its value type and unit,
 * timestamp and operations, plus a back-reference to the owning Channel.
 */
using AlexaNetLibrary.Entities.Base;
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Homematic.Entities;

public class Datapoint : InvalidateableObjectBase {

   #region Construction

   /// <summary>
   /// Only stores the owner; the datapoint is not added to the channel's Datapoints list.
   /// </summary>
   public Datapoint(Channel channel) {
      Channel = channel;
   }

   #endregion Construction


   #region Properties

   public string Name { get; set; }
   public DeviceChannelDatapointType Type { get; set; }
   public int IseId { get; set; }
   public string Value { get; set; }
   public DeviceChannelDatapointValueTypeEnum ValueType { get; set; }

   public string ValueUnit { get; set; }
   public int Timestamp { get; set; }
   public int Operations { get; set; }

   public Channel Channel { get; set; }

   #endregion Properties


   #region Methods

   /// <summary>
   /// Returns null if Name was never set.
   /// </summary>
   public override string ToString() {
      return Name;
   }

   #endregion Methods

}
