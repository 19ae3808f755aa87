using HostStandIns;
using HostStandIns.Ccu;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// Runs the stand-ins of the outside hosts (stubs/HostStandIns) in-process, once for all tests of the collection
/// <see cref="SystemCollection.Name"/>. The stand-ins own fixed loopback ports, so only that collection may start them.
/// </summary>
public sealed class StandInsFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;

    /// <summary>
    /// The Homematic CCU stand-in (address, ports, device data, stored values, registered callbacks and tokens).
    /// </summary>
    public CcuStandIn Ccu => App.Services.GetRequiredService<CcuStandIn>();

    /// <summary>
    /// The host of the CCU stand-in, as the gateway's settings name it (e.g. 127.0.0.2).
    /// </summary>
    public string CcuHost => Ccu.Address.ToString();

    public async Task InitializeAsync()
    {
        App = StandInHost.Build([], new Dictionary<string, string?> { ["Logging:LogLevel:Default"] = "Warning" });
        await App.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
