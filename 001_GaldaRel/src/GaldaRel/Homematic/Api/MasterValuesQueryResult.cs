using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;

namespace GaldaRel.Homematic.Api;

/// <summary>
/// QueryDatapoints is a list of pairs, so one datapoint name may appear more than once.
/// RequestedDatapointValues holds each name only once.
/// </summary>
public class MasterValuesQueryResult
{
    /// <summary>
    /// Gets or sets the device ise identifier.
    /// </summary>
    /// <value>The device ise identifier.</value>
    public Int32 DeviceIseId { get; set; }

    /// <summary>
    /// Gets or sets the alexa smart home device.
    /// </summary>
    /// <value>The alexa smart home device.</value>
    public AlexaSmartHomeDevice AlexaSmartHomeDevice { get; set; }

    /// <summary>
    /// Gets or sets the master values.
    /// </summary>
    /// <value>The master values.</value>
    public Dictionary<String, String> MasterValues { get; set; }

    /// <summary>
    /// Gets or sets the requested datapoint values.
    /// </summary>
    /// <value>The requested datapoint values.</value>
    public Dictionary<OperationDatapointNameEnum, String> RequestedDatapointValues { get; set; }

    /// <summary>
    /// Gets or sets the query datapoints.
    /// </summary>
    /// <value>The query datapoints.</value>
    public List<KeyValuePair<OperationDatapointNameEnum, Int32>> QueryDatapoints { get; set; }

    /// <summary>
    /// Gets or sets the query off state value.
    /// </summary>
    /// <value>The query off state value.</value>
    public String QueryOffStateValue { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [error occured].
    /// </summary>
    /// <value><c>true</c> if [error occured]; otherwise, <c>false</c>.</value>
    public Boolean ErrorOccured { get; set; }

    /// <summary>
    /// Gets or sets the error string.
    /// </summary>
    /// <value>The error string.</value>
    public String ErrorString { get; set; }
}
