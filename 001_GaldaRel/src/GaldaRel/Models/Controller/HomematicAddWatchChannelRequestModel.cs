/*
 * Carries a single channel address string for adding a watched channel.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicAddWatchChannelRequestModel
    {
        public string ChannelAddress { get; set; }
    }
}
