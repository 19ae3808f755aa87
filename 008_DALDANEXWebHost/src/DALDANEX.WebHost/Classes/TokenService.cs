/*
 * Issues JWTs signed with HMAC-SHA256. Issuer, audience and secret are read from TokenSecurity on
 * each call, so values set by TokenSecurity.Initialize apply to every token created after it.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using DALDANEX.WebHost.Interfaces;
using DALDANEX.WebHost.SetupOptions;
using Microsoft.IdentityModel.Tokens;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Creates tokens signed with the configured token secret (see TokenSecurity)
/// </summary>
/// <typeparam name="TRoleEnum">The enumeration of the roles</typeparam>
public class TokenService<TRoleEnum> : ITokenService<TRoleEnum> where TRoleEnum : Enum
{
    /// <summary>
    /// Name of the token configuration section
    /// </summary>
    public string TokenConfigurationSectionName { get; set; }

    public string ConfiguredUserIdentifierClaim { get; set; } = ClaimTypes.NameIdentifier;

    public string ConfiguredUserNameClaim { get; set; }

    public string ConfiguredUserEmailClaim { get; set; }

    public PolicyOptions? PolicyOptions { get; set; }

    public string CreateToken(Guid userIdentifier, int validMinutes, TRoleEnum[] roles)
    {
        var claims = new List<Claim> { new(ConfiguredUserIdentifierClaim, userIdentifier.ToString()) };
        // Each role becomes one role claim holding the enum member name, e.g. [Admin, User] gives
        // two claims; null roles add none.
        claims.AddRange((roles ?? []).Select(r => new Claim(ClaimTypes.Role, r.ToString())));

        var now = DateTime.UtcNow;
        // The token is valid from the creation time in UTC until validMinutes later, e.g. 60 gives
        // one hour.
        var token = new JwtSecurityToken(
            TokenSecurity.Issuer,
            TokenSecurity.Audience,
            claims,
            now,
            now.AddMinutes(validMinutes),
            new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(TokenSecurity.Secret)),
                SecurityAlgorithms.HmacSha256));

        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
