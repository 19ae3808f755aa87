namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

/// <summary>
/// The result of a command of the OpenVPN admin service (its easy-rsa/OpenVPN scripts).
/// </summary>
public abstract class OpenVpnAdminResult
{
    /// <summary>
    /// Gets or sets a value indicating whether the command succeeded.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the standard output of the command.
    /// </summary>
    public string StandardOutput { get; set; }

    /// <summary>
    /// Gets or sets the error output of the command.
    /// </summary>
    public string ErrorOutput { get; set; }

    /// <summary>
    /// Gets or sets the message of the error, if the request failed.
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the message of the exception, if the request failed with one.
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// Gets or sets the failure described for the user.
    /// </summary>
    public string Failure { get; set; }
}
