/*
 * Authorization kinds. Invalid comes first, so it is the default value, 0.
 */
namespace DALDANEX.ApiClient.Enumerations
{
    public enum AuthorizationType
    {
        Invalid,
        Anonymous,
        Basic,
        Bearer
    }
}
