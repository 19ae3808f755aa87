using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// The stand-ins of the outside hosts, then the program from its start (self-hosted mode, its settings point at the
/// stand-ins) once it discovered the CCU's devices, shared by all test classes of a collection (<see cref="SystemCollection"/>,
/// <see cref="DiscoveryCollection"/>).
/// </summary>
public sealed class SystemFixture : IAsyncLifetime
{
    /// <summary>
    /// Built here but not started; UnreachableAsync starts it only when a test needs it.
    /// </summary>
    private readonly GaldaRelHostFixture _unreachable = new(new()
    {
        ["Configuration:Username"] = Unreachable, ["Configuration:HomematicHostname"] = "127.0.0.3"
    });

    /// <summary>
    /// Holds the start task, so every caller awaits the same single start.
    /// </summary>
    private Task? _unreachableStarted;

    /// <summary>
    /// The user of <see cref="UnreachableAsync"/>
    /// </summary>
    public const string Unreachable = "unreachable@galdarel.local";

    public StandInsFixture StandIns { get; } = new();

    public GaldaRelHostFixture Gateway { get; } = new();

    /// <summary>
    /// A second self-hosted program whose CCU does not answer (nothing listens on 127.0.0.3), started on first use.
    /// </summary>
    public async Task<GaldaRelHostFixture> UnreachableAsync()
    {
        // With ??= the program is started at most once per fixture, and later calls await the
        // finished task.
        await (_unreachableStarted ??= _unreachable.InitializeAsync());
        return _unreachable;
    }

    public async Task InitializeAsync()
    {
        await StandIns.InitializeAsync();
        await Gateway.InitializeAsync();
        // Tests begin only once the program knows the CCU's devices.
        await Gateway.DiscoveredAsync();
    }

    public async Task DisposeAsync()
    {
        // Only a program that was started is disposed.
        if (_unreachableStarted != null)
        {
            await _unreachable.DisposeAsync();
        }

        await Gateway.DisposeAsync();
        await StandIns.DisposeAsync();
    }
}

/// <summary>
/// Test classes marked [Collection(SystemCollection.Name)] share the stand-ins and one running program
/// </summary>
[CollectionDefinition(Name)]
public sealed class SystemCollection : ICollectionFixture<SystemFixture>
{
    public const string Name = "System";
}

/// <summary>
/// The Alexa discovery through the program waits 60 s for its AddOrUpdateReport: its test runs beside the collection System,
/// with a program of its own on the shared stand-ins.
/// </summary>
[CollectionDefinition(Name)]
public sealed class DiscoveryCollection : ICollectionFixture<SystemFixture>
{
    public const string Name = "Discovery";
}
