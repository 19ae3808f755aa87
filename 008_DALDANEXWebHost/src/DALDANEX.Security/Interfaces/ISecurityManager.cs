namespace DALDANEX.Security.Interfaces;

/// <summary>
/// The security manager of the application
/// </summary>
public interface ISecurityManager
{
}
