using GaldaRel.Controllers;

using DALDANEX.Homematic.ApiClient.Models.XmlApi;

namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// Holds the current datapoint values of the devices of the gateways' users (one <see cref="IDatapointStateRepository"/> per user).
/// </summary>
public interface IDatapointStateManager
{
    /// <summary>
    /// Initializes the state repository of the user with the values of the given state list.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="currentStatelist">The state list read from the CCU.</param>
    void AddStates(string username, StateList currentStatelist);

    /// <summary>
    /// Updates a datapoint value of the user from an event of the CCU.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="homematicEvent">The event.</param>
    /// <returns>The value as the state list stores it</returns>
    string UpdateDatapointValue(string username, HomematicEvent homematicEvent);

    /// <summary>
    /// Updates a datapoint value of the user.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="datapointIseId">The ise id of the datapoint.</param>
    /// <param name="value">The new value.</param>
    /// <returns>The new value</returns>
    string UpdateDatapointValue(string username, string datapointIseId, string value);

    /// <summary>
    /// Gets the value of a datapoint of the user.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="iseId">The ise id of the datapoint.</param>
    /// <returns>The value</returns>
    string GetValue(string username, string iseId);

    /// <summary>
    /// Gets the known values of the given datapoints of the user.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="iseIds">The ise ids of the datapoints.</param>
    /// <returns>The values by ise id</returns>
    Dictionary<int, string> GetDatapointValues(string username, params int[] iseIds);

    /// <summary>
    /// Gets the value of a datapoint of the user by the datapoint name of the state list.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="statelistDatapointName">The datapoint (or channel address) name.</param>
    /// <param name="datapointPostfix">The datapoint type (e.g. STATE).</param>
    /// <returns>The value</returns>
    string GetDatapointValue(string username, string statelistDatapointName, string datapointPostfix);
}
