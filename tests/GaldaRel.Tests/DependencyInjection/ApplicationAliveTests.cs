/*
 * Verifies the liveness watchdog that WithApplicationAliveStatus registers. An observed part that
 * keeps calling ReportAlive must not trigger the terminate callback, and one that stops must
 * trigger it. The callback's arguments are captured in a TaskCompletionSource so the test can
 * await them with a timeout.
 */
using DALDANEX.DependencyInjection.ApplicationAlive;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.DependencyInjection;

public enum TestApplicationParts
{
    Worker
}

public class ApplicationAliveTests
{
    [Fact]
    public async Task TerminateCallbackFiresOnlyAfterObservedPartStopsReporting()
    {
        using var provider = new ServiceCollection().WithApplicationAliveStatus<TestApplicationParts>().BuildServiceProvider();
        var status = provider.ApplicationAlive<TestApplicationParts>();
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inside TrySetResult
        // on the watchdog's thread.
        var terminated = new TaskCompletionSource<(string Message, Exception Exception)>(TaskCreationOptions.RunContinuationsAsynchronously);
        status.AddTerminateCallback((message, exception) => terminated.TrySetResult((message, exception)));

        // The part is observed with the value 2. Reports every 200 ms for about 2.4 s must keep
        // the callback silent; after that reporting stops and the callback is expected within 10
        // s.
        status.AddObservedApplicationPart(TestApplicationParts.Worker, 2);
        for (var i = 0; i < 12; i++)
        {
            await Task.Delay(200);
            status.ReportAlive(TestApplicationParts.Worker);
        }
        Assert.False(terminated.Task.IsCompleted);

        // The message must name the part, and an exception must come with it.
        var (message, exception) = await terminated.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Contains(nameof(TestApplicationParts.Worker), message);
        Assert.NotNull(exception);
    }
}
