namespace GaldaRel.Homematic.Api;

/// <summary>
/// The setup methods return ICcuHost, so address, credentials and the XML-API authorization can be
/// set in one chained expression.
/// </summary>
public interface ICcuHost
{
    #region Properties
    /// <summary>
    /// Gets a value indicating whether this instance is reachable.
    /// </summary>
    /// <value><c>true</c> if this instance is reachable; otherwise, <c>false</c>.</value>
    bool IsReachable { get; }

    /// <summary>
    /// This type is nested in the CcuHost class, so the interface cannot compile without that
    /// class.
    /// </summary>
    CcuHost.ConnectivityFailureEnum ConnectivityFailure { get; }

    /// <summary>
    /// Gets a value indicating whether all mandatory ports are available.
    /// </summary>
    /// <value><c>true</c> if [mandatory ports available]; otherwise, <c>false</c>.</value>
    bool MandatoryPortsAvailable { get; }

    /// <summary>
    /// In case a URL is reachable, but no service is available, thes list has content.
    /// </summary>
    /// <value>The url failures.</value>
    List<string> PortFailures { get; }
    #endregion

    #region Methods
    /// <summary>
    /// Sets this instances host (CCU) address for all following operations.
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    ICcuHost OfAddress(string address);

    /// <summary>
    /// Adds CCU credentials for this request.
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    ICcuHost WithCcuCredentials(string username, string password);

    /// <summary>
    /// Adds this mandatory code to execute requests to CCU XML-API.
    /// </summary>
    /// <param name="authorization"></param>
    ICcuHost WithXmlApiAuthorization(string authorization);

    /// <summary>
    /// Returns the reachable flag.
    /// True: the url for this instance is reachable
    /// False: the url for this instance is not reachable
    /// </summary>
    /// <returns></returns>
    Task<bool> ReachableCheckAsync();

    /// <summary>
    /// Check all mandatory ports.
    /// </summary>
    /// <returns></returns>
    Task<bool> PortCheckAsync();

    /// <summary>
    /// Chck the XML-API with status request. 
    /// </summary>
    /// <returns></returns>
    Task<bool> XmlApiCheck();

    /// <summary>
    /// Returns Task&lt;bool&gt; like the Async-suffixed checks and is awaited the same way.
    /// </summary>
    Task<bool> TclRegaCheck();

    /// <summary>
    /// Checks if cuurent CCU-URL is reachable, the required ports are reachable and the XML-API can answer a simple request to ensure the given username and password is correct.
    /// </summary>
    /// <param name="includeLog">Include a full log, it true.</param>
    /// <returns>True if all checks succeeds, othwise false.</returns>
    Task<bool> CompleteCheckAsync(bool? includeLog = null);

    /// <summary>
    /// Returns ICcuHost like the other With methods, so it can be placed in the same chain.
    /// </summary>
    ICcuHost WithLog();
    #endregion
}
