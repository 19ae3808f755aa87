// Stand-ins for the outside hosts of the GaldaRel gateway (Homematic CCU, ...): the program that starts them.
// Start: dotnet run --project stubs/HostStandIns   (settings: standins.json, STANDINS_ environment variables, command line)

namespace HostStandIns;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        await using var app = StandInHost.Build(args);
        await app.RunAsync();
    }
}
