namespace DALDANEX.HConnect.Backend.ApiClient;

using System;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The state of the CCU of a user, to report to the backend.
/// </summary>
public class HomematicStatusItem
{
    /// <summary>
    /// Gets or sets the name of the user (client) the CCU belongs to.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the state of the CCU.
    /// </summary>
    public HomematicStatusEnum Status { get; set; }

    /// <summary>
    /// Gets or sets the point in time (UTC) the state was detected.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Creates the state item of a user's CCU, detected now.
    /// </summary>
    /// <param name="username">The name of the user.</param>
    /// <param name="status">The state of the CCU.</param>
    /// <returns>The state item.</returns>
    public static HomematicStatusItem Create(string username, HomematicStatusEnum status)
    {
        return new HomematicStatusItem { Username = username, Status = status, Timestamp = DateTime.UtcNow };
    }
}
