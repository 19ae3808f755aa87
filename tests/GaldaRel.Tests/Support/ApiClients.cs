using System.Reflection;
using DALDANEX.ApiClient.Extensions;

namespace GaldaRel.Tests.Support;

/// <summary>
/// 004's UseApiClient registers its shared services once per process (static flags): service collections of the tests get them
/// through <see cref="Register{T}"/>, one at a time (fixtures of parallel collections build their services at once).
/// </summary>
public static class ApiClients
{
    private static readonly object Gate = new();

    /// <summary>
    /// Runs the registration from a fresh state of the flags.
    /// </summary>
    public static T Register<T>(Func<T> registration)
    {
        lock (Gate)
        {
            foreach (var flag in typeof(ServiceCollectionExtensions).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType == typeof(bool)))
            {
                flag.SetValue(null, false);
            }

            return registration();
        }
    }
}
