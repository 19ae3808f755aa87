using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Controllers;

/// <summary>
/// Gateway API for the portal (006 GatewayApiClient): the access tokens the gateway sends its events with.
/// </summary>
[Authorize]
[Route("AccessToken")]
public class AccessTokenController : Controller
{
    private IAlexaEventgatewayAccessTokenManager TokenManager { get; }

    public AccessTokenController(IServiceProvider serviceProvider)
    {
        TokenManager = serviceProvider.GetRequiredService<IAlexaEventgatewayAccessTokenManager>();
    }

    /// <summary>
    /// Stores the Alexa Event Gateway access token of a user (and connected account)
    /// </summary>
    [HttpPost("Alexa/Eventgateway")]
    public IActionResult AlexaEventgateway([FromBody] HConnectAlexaEventgatewayAccessToken accessToken)
    {
        TokenManager.UpdateToken(accessToken);
        return Ok();
    }
}
