using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace DALDANEX.WebHost.SetupOptions;

/// <summary>
/// Setup options of the jwt bearer authentication
/// </summary>
public class JwtBearerAuthenticationOptions
{
    public JwtBearerEvents Events { get; set; } = new();
}
