using DALDANEX.SecureShell.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace GaldaRel.Tests.SecureShell;

public class SecureShellManagerTests
{
    private static ServiceProvider CreateProvider()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SecureShell:KeyPath"] = "Keys",
            ["SecureShell:DefaultHost"] = "vpn",
            ["SecureShell:Hosts:0:Id"] = "vpn",
            ["SecureShell:Hosts:0:Hostname"] = "127.0.0.1",
            ["SecureShell:Hosts:0:Username"] = "hconnect",
            ["SecureShell:Hosts:0:AuthMethod"] = "PublicKey",
            ["SecureShell:Hosts:0:KeyName"] = "vpn",
            ["SecureShell:ExecuteProcessOptions:0:Process"] = "Shell",
            ["SecureShell:ExecuteProcessOptions:0:Command"] = "/bin/sh -c",
            ["SecureShell:ExecuteProcessOptions:0:ExecuteProcess"] = "Local",
        }).Build();

        return new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddLogging()
            .UseSecureShellManager()
            .BuildServiceProvider();
    }

    [Theory]
    [InlineData("echo \"out-$0\"", 0, true, "out-a b $HOME")]
    [InlineData("echo \"out-$0\"; echo failed >&2; exit 3", 3, false, "out-a b $HOME\nfailed")]
    public async Task LocalProcessReturnsExitCodeAndOutput(string script, int exitCode, bool success, string output)
    {
        using var provider = CreateProvider();

        var result = await provider.SecureShellManager()
            .CreateProcess("shell")
            .WithProcessDescription("Test shell")
            .WithArguments(script, "a b $HOME")
            .WithCorrelationInformation("test")
            .ExecuteAsync();
        result.LogResult(provider.GetRequiredService<ILogger<SecureShellManagerTests>>());

        Assert.Equal(success, result.Success);
        Assert.Equal(exitCode, result.ExitCode);
        Assert.Equal(output, result.ProcessOutputConsole.Replace(Environment.NewLine, "\n"));
        Assert.Equal(success, string.IsNullOrEmpty(result.Error));
    }

    [Fact]
    public async Task UnknownProcessGivesFailedResult()
    {
        using var provider = CreateProvider();

        var result = await provider.SecureShellManager()
            .CreateProcess("RevokeClient")
            .WithArguments("user")
            .ExecuteAsync();

        Assert.False(result.Success);
        Assert.NotEqual(0, result.ExitCode);
        Assert.False(string.IsNullOrEmpty(result.Error));
    }
}
