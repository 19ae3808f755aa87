/*
 * Pairs a channel, identified by a nullable IseId and a ChannelName, with a custom name and an
 * IgnoreChannel flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class ConfigurationCustomChannelOption
    {
        #region fields

        #endregion

        #region properties

        public int? IseId { get; set; }

        public string ChannelName { get; set; }

        public string CustomChannelName { get; set; }

        public bool IgnoreChannel { get; set; }
        #endregion
    }
}
