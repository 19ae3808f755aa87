/*
 * Builds and runs a web host in-process on an OS-chosen loopback port. It checks that
 * auto-registration picks up TestApplicationLifetime, whose OnStarted completes a static task with
 * the host's provider. The test then stops the host through that provider and waits for the run to
 * end, each wait capped at twenty seconds.
 */
using System.Net;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.WebHost.Classes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace GaldaRel.Tests.Start;

[AutoRegisterSingleton]
public class TestApplicationLifetime(IServiceProvider serviceProvider) : ApplicationLifetimeServiceBase(serviceProvider)
{
    /// <summary>
    /// Static, so the test can await it without resolving the service. Asynchronous continuations
    /// keep the test off the host's start-up thread.
    /// </summary>
    public static readonly TaskCompletionSource<IServiceProvider> Started = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public override void OnStarted() => Started.TrySetResult(ServiceProvider);
}

public class ApplicationLifetimeTests
{
    [Fact]
    public async Task RunningTheBuiltAppCallsOnStartedOfAutoRegisteredLifetimeServices()
    {
        var builder = DaldanexWebHostBuilder.CreateBuilder("--environment=Test").AddControllers();
        builder.Services.UseAutoRegistration();

        var run = builder.BuildApp(bindings: [new WebHostBinding { ListenAddress = IPAddress.Loopback, ListenPort = 0 }])
            .MapControllers()
            .RunAsync();

        var provider = await TestApplicationLifetime.Started.Task.WaitAsync(TimeSpan.FromSeconds(20));
        provider.GetRequiredService<IHostApplicationLifetime>().StopApplication();
        await run.WaitAsync(TimeSpan.FromSeconds(20));
    }
}
