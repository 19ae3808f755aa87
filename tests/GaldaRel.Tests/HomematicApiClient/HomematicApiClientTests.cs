/*
 * Calls the Homematic XML API client against the test CCU host. It reads the installed API version
 * under German culture and lists the registered tokens with the web UI session id. It then
 * registers one token and checks that exactly that token was added. An unknown session gives
 * NotAuthenticated, and a closed port gives RemoteNotFound.
 */
using System.Globalization;
using DALDANEX.Homematic.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Extensions;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.HomematicApiClient;

[Collection(SystemCollection.Name)]
public class HomematicApiClientTests
{
    private readonly StandInsFixture _standIns;

    public HomematicApiClientTests(SystemFixture system)
    {
        _standIns = system.StandIns;
    }

    /// <summary>
    /// Each call builds a new service provider, so no client state is shared between tests.
    /// </summary>
    private static DALDANEX.Homematic.ApiClient.Interfaces.IHomematicApiClient Client()
        => new ServiceCollection().AddHomematicApiClient().BuildServiceProvider().HomematicApiClient();

    [Fact]
    public async Task ReadsVersionAndTokensAndRegistersAToken()
    {
        var client = Client();
        var host = _standIns.CcuHost;
        var sid = _standIns.Ccu.WebUiSessionId;
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the version must still parse to 2.3m.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var version = await client.GetXmlApiVersion(host, "Admin", "secret");
            Assert.Equal((XmlApiResultStatus.Ok, 2.3m), (version.ResultStatus, version.InstalledVersion));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var before = await client.GetRegisteredTokens(host, sid, "Admin", "secret");
        Assert.Equal(XmlApiResultStatus.Ok, before.ResultStatus);

        var created = await client.CreateXmlApiToken("HConnectXmlApi", host, sid, "Admin", "secret");
        Assert.Equal(XmlApiResultStatus.Ok, created.ResultStatus);
        Assert.False(string.IsNullOrEmpty(created.Token));

        var after = await client.GetRegisteredTokens(host, sid, "Admin", "secret");
        Assert.Contains(after.Tokens, t => t.Token == created.Token && t.Description == "HConnectXmlApi");
        // Registering adds exactly one token.
        Assert.Equal(before.Tokens.Count + 1, after.Tokens.Count);

        var unknownSid = await client.GetRegisteredTokens(host, "@unknown@", "Admin", "secret");
        Assert.Equal(XmlApiResultStatus.NotAuthenticated, unknownSid.ResultStatus);
    }

    [Fact]
    public async Task UnreachableCcuGivesRemoteNotFound()
    {
        // Port 1 on loopback with empty credentials is expected to refuse the connection.
        var version = await Client().GetXmlApiVersion("127.0.0.1:1", "", "");

        Assert.Equal(XmlApiResultStatus.RemoteNotFound, version.ResultStatus);
    }
}
