using GaldaRel.Controllers;

using DALDANEX.Homematic.ApiClient.Models.XmlApi;

namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// Holds the current datapoint values of the devices of one user.
/// </summary>
public interface IDatapointStateRepository
{
    /// <summary>
    /// Sets the user of the repository (as long as it is not initialized).
    /// </summary>
    /// <param name="username">The username.</param>
    /// <returns>The repository</returns>
    IDatapointStateRepository ForUser(string username);

    /// <summary>
    /// Initializes the repository with the values of the given state list; old values are removed.
    /// </summary>
    /// <param name="currentStatelist">The state list read from the CCU.</param>
    void Initialize(StateList currentStatelist);

    /// <summary>
    /// Gets the value of a datapoint.
    /// </summary>
    /// <param name="iseId">The ise id of the datapoint.</param>
    /// <returns>The value, or <c>null</c> when the datapoint is unknown</returns>
    string GetValue(string iseId);

    /// <summary>
    /// Updates a datapoint value.
    /// </summary>
    /// <param name="datapointIseId">The ise id of the datapoint.</param>
    /// <param name="value">The new value.</param>
    /// <returns>The new value</returns>
    string UpdateDatapointValue(string datapointIseId, string value);

    /// <summary>
    /// Updates a datapoint value from an event of the CCU.
    /// </summary>
    /// <param name="homematicEvent">The event.</param>
    /// <returns>The value as the state list stores it</returns>
    string UpdateDatapointValue(HomematicEvent homematicEvent);

    /// <summary>
    /// Gets the value of a datapoint by the datapoint name of the state list.
    /// </summary>
    /// <param name="statelistDatapointName">The datapoint (or channel address) name.</param>
    /// <param name="datapointPostfix">The datapoint type (e.g. STATE).</param>
    /// <returns>The value, or <c>null</c> when the datapoint is unknown</returns>
    string GetDatapointValue(string statelistDatapointName, string datapointPostfix);
}
