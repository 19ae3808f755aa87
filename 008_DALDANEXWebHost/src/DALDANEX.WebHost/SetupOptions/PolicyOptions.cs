/*
 * Carries the service collection used during policy setup, together with the claim types read for
 * a user's id, name and email, which default to the standard ClaimTypes.
 */
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.WebHost.SetupOptions;

/// <summary>
/// Setup options of the policy authorization
/// </summary>
public class PolicyOptions
{
    public IServiceCollection Services { get; }

    public string UserIdentifierClaim { get; set; } = ClaimTypes.NameIdentifier;

    public string UserNameClaim { get; set; } = ClaimTypes.Name;

    public string UserEmailClaim { get; set; } = ClaimTypes.Email;

    public PolicyOptions(IServiceCollection services)
    {
        Services = services;
    }
}
