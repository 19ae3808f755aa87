using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// The stand-ins of the outside hosts, then the program from its start (self-hosted mode, its settings point at the
/// stand-ins), shared by all test classes of the collection <see cref="SystemCollection.Name"/>.
/// </summary>
public sealed class SystemFixture : IAsyncLifetime
{
    public StandInsFixture StandIns { get; } = new();

    public GaldaRelHostFixture Gateway { get; } = new();

    public async Task InitializeAsync()
    {
        await StandIns.InitializeAsync();
        await Gateway.InitializeAsync();
    }

    public async Task DisposeAsync()
    {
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
