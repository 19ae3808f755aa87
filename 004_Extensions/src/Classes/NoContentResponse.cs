/*
 * Empty marker type; the untyped ClientRequest uses it as the accessor's response type.
 */
namespace DALDANEX.ApiClient.Classes
{
    public class NoContentResponse { }
}
