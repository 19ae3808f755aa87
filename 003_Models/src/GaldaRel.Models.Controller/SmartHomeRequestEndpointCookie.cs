/*
 * Type with no members; an instance serializes to an empty JSON object.
 */
namespace GaldaRel.Models.Controller
{
    public class SmartHomeRequestEndpointCookie
    {
        public SmartHomeRequestEndpointCookie()
        {

        }
    }
}
