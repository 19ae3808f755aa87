using System.Linq;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;
using GaldaRel.Controllers.Base;
using GaldaRel.HttpFilter;
using GaldaRel.Middleware.Filter;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace GaldaRel.Controllers;

/// <summary>
/// Gateway API for the portal (006 GatewayApiClient): what the CCU of the user named by the header GW-USER offers to configure.
/// </summary>
[Authorize]
[Route("Configuration")]
public class ConfigurationController : BaseController
{
    public ConfigurationController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>
    /// The scopes of the channels of the user's valid Alexa smart home devices
    /// </summary>
    [HttpGet("ValidScopes")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public IActionResult ValidScopes()
    {
        var scopes = Scope.Gateway.GetAllValidAlexaSmartHomeDevices()
                          .SelectMany(d => d.OperatableChannels.SelectMany(oc => oc.Scopes))
                          .Distinct(StringComparer.OrdinalIgnoreCase);

        return Ok(new ValidScopesDto { ValidScopes = scopes.ToList() });
    }

    /// <summary>
    /// The programs of the user's CCU
    /// </summary>
    [HttpGet("Homematic/Programs")]
    [GatewayUserScopeFilter(GatewayMode = RequestGatewayMode.OnDemand)]
    public IActionResult HomematicPrograms()
    {
        return Ok(Scope.Gateway.GetHomematicPrograms());
    }
}
