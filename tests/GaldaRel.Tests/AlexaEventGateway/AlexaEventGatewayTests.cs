using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.AlexaEventGateway;

/// <summary>
/// The events that the gateway's callers send are asserted through the running program (Controllers, Rpc, GatewayApi tests);
/// here, through the program's services (002's client, tokens stored with UpdateToken), a receiver without a valid token.
/// </summary>
[Collection(SystemCollection.Name)]
public class AlexaEventGatewayTests(SystemFixture system, GatewayServicesFixture services) : IClassFixture<GatewayServicesFixture>
{
    /// <summary>
    /// The null row stores no token, so the result must be ReceiverMissingToken. The -1 row stores
    /// a token that expired an hour ago, so the result must be ReceiverTokenExpired.
    /// </summary>
    [Theory]
    [InlineData(null, AlexaEventGatewayStatus.ReceiverMissingToken)]
    [InlineData(-1, AlexaEventGatewayStatus.ReceiverTokenExpired)]
    public async Task AReceiverWithoutValidTokenGetsNothing(int? expiresInHours, AlexaEventGatewayStatus status)
    {
        // A fresh receiver and token for each run mean that no token stored by another test in the
        // shared system collection can match.
        var receiver = $"{Guid.NewGuid():N}@galdarel.local";
        var token = $"token-{Guid.NewGuid():N}";
        if (expiresInHours.HasValue)
        {
            services.Services.GetRequiredService<IAlexaEventgatewayAccessTokenManager>().UpdateToken(new HConnectAlexaEventgatewayAccessToken
            {
                Username = receiver, ConnectedAccountId = 0, AccessToken = token, AccessTokenExpires = DateTime.UtcNow.AddHours(expiresInHours.Value)
            });
        }

        var result = await services.Gateway.SendDoorbellEventAsync(receiver, 0, "HCDESD_1091");

        Assert.Equal(status, result.Status);
        Assert.Empty(await system.StandIns.EventsAsync(token, count: 0));
    }
}
