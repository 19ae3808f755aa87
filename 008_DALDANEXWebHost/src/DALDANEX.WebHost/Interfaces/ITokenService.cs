namespace DALDANEX.WebHost.Interfaces;

/// <summary>
/// The application token service
/// </summary>
public interface ITokenService
{
}

/// <summary>
/// The application token service creating tokens with role claims
/// </summary>
/// <typeparam name="TRoleEnum">The enumeration of the roles</typeparam>
public interface ITokenService<TRoleEnum> : ITokenService where TRoleEnum : Enum
{
    /// <summary>
    /// Creates a signed token for the user with the roles
    /// </summary>
    string CreateToken(Guid userIdentifier, int validMinutes, TRoleEnum[] roles);
}
