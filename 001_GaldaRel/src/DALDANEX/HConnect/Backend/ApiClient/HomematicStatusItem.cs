namespace DALDANEX.HConnect.Backend.ApiClient;

/// <summary>
/// The state of the CCU of a user, to report to the backend.
/// </summary>
public class HomematicStatusItem
{
    // TODO(area F): members and implementation (see the callers)
}
