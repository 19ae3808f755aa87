/*
 * Checks against the running program that the main port answers /State/Ping over HTTPS with 200
 * and that the RPC port answers plain HTTP.
 */
using System.Net;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.Start;

[Collection(SystemCollection.Name)]
public class HostStartTests(SystemFixture system)
{
    private readonly GaldaRelHostFixture host = system.Gateway;

    [Fact]
    public async Task ProgramAnswersPingWithHttpsOnMainPortAndListensWithHttpOnRpcPort()
    {
        using var main = await host.Main.GetAsync("/State/Ping");
        using var rpc = await host.Rpc.GetAsync("/");

        Assert.Equal(Uri.UriSchemeHttps, host.Main.BaseAddress!.Scheme);
        Assert.Equal(HttpStatusCode.OK, main.StatusCode);
        // Any HTTP status passes, since only a listening HTTP server is checked. The program
        // output is shown on failure.
        Assert.True((int)rpc.StatusCode is >= 200 and < 600, host.Output);
    }
}
