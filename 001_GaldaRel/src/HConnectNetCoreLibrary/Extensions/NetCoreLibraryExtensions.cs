namespace HConnectNetCoreLibrary.Extensions;

/// <summary>
/// Extensions of the HConnect .NET Core library (enum values by EnumMember, bool values, case insensitive replace, device type representation).
/// </summary>
public static class NetCoreLibraryExtensions
{
    // TODO(area C): members and implementation (see the callers)
}
