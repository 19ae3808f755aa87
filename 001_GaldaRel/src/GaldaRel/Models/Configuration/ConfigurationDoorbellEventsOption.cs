/*
 * Ties a doorbell id and name to a datapoint address, type and value plus an OnChangeOnly flag,
 * with every datapoint field kept as a string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldaRel.Models.Configuration
{
    [Serializable]
    public class ConfigurationDoorbellEventsOption
    {
        #region properties

        public int DoorbellId { get; set; }
        public string DoorbellName { get; set; }
        public string DatapointAddress { get; set; }
        public string DatapointType { get; set; }
        public string DatapointValue { get; set; }
        public bool OnChangeOnly { get; set; }

        #endregion
    }
}
