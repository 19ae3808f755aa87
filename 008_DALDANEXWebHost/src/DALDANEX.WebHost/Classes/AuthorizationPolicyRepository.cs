using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Authorization policies of the application based on the 'role' token claim
/// </summary>
/// <typeparam name="TPolicyEnum">The enumeration of the policies</typeparam>
/// <typeparam name="TRoleEnum">The enumeration of the roles</typeparam>
public class AuthorizationPolicyRepository<TPolicyEnum, TRoleEnum>
    where TPolicyEnum : Enum
    where TRoleEnum : Enum
{
    public AuthorizationPolicyRepository(DaldanexWebHostBuilder builder)
    {
        builder.Services.AddAuthorization();
    }
}
