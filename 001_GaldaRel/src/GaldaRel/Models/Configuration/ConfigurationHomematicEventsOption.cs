/*
 * Describes one configured event by name, channel, address, datapoint, parameter type and value,
 * plus an EventOnChangeValueOnly flag. Log writes these fields to a logger the caller supplies, at
 * a level the caller chooses.
 */
using Microsoft.Extensions.Logging;

namespace GaldaRel.Models.Configuration
{
    [Serializable]
    public class ConfigurationHomematicEventsOption
    {
        #region properties

        public string Eventname { get; set; }

        public string Channelname { get; set; }

        public string Address { get; set; }

        public string Datapoint { get; set; }

        public string ParameterType { get; set; }

        public string ParameterValue { get; set; }

        public bool EventOnChangeValueOnly { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Emits seven separate entries, one per property, with labels padded to a common width so
        /// they line up; the named placeholders let structured logging providers keep each value as
        /// a property.
        /// </summary>
        public void Log(ILogger logger, LogLevel logLevel)
        {
            logger.Log(logLevel, "ConfiguredHomematicEvent: {Eventname}", Eventname);
            logger.Log(logLevel, "Channel                 : {Channelname}", Channelname);
            logger.Log(logLevel, "Address                 : {Address}", Address);
            logger.Log(logLevel, "Datapoint               : {Datapoint}", Datapoint);
            logger.Log(logLevel, "ParameterType           : {ParameterType}", ParameterType);
            logger.Log(logLevel, "ParameterValue          : {ParameterValue}", ParameterValue);
            logger.Log(logLevel, "OnChangeOnly            : {EventOnChangeValueOnly}", EventOnChangeValueOnly);
        }

        #endregion
    }
}
