namespace GaldaRel.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Homematic.Entities.Attributes.Base;
using DALDANEX.Amazon.Alexa.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.Events;

/// <summary>
/// Extensions on Alexa as payload <see cref="ReportProperty" /> objects.
/// </summary>
public static class ReportPropertyExtensions
{
    /// <summary>
    /// Creates an aggregate properties object which instructs Alexa to report aggregated values.
    /// </summary>
    /// <param name="propertiesToReport">The properties to report.</param>
    /// <param name="uncertaintyInMilliseconds">The uncertainty in milliseconds.</param>
    /// <returns>An object which instructs Alexa to report aggregated values.</returns>
    public static IEnumerable<AlexaResponseReportProperties> CreateReportProperties(
        this IEnumerable<ReportProperty> propertiesToReport,
        int uncertaintyInMilliseconds = 0)
    {
        // The input is materialized once, so the emptiness check and the projection do not
        // enumerate the source twice. Each entry is stamped with the current UTC time in the
        // sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) plus a literal "Z", with no fractional
        // seconds. Entries are read one at a time, so stamps can differ by a second. For
        // duplicates by namespace and name, GroupBy keeps the first in input order and drops the
        // rest.
        var reportPropertiesList = propertiesToReport.ToList();
        if (!reportPropertiesList.Any())
        {
            // Empty input yields an empty sequence, not null.
            return Enumerable.Empty<AlexaResponseReportProperties>();
        }

        // Every alexa interface property in HomeMatic could be a part of multiple alexa interface classes.
        // Therefore we group all properties by _propertyNamespace_ and _propertyName_ to avoid multiple
        // properties with the same namespace and name (which Alexa does not allow.)
        return reportPropertiesList.Select(p => new AlexaResponseReportProperties
        {
            Instance = p.Instance,
            PropertyNamespace = p.AlexaInterface.AlexaApiValue(),
            PropertyName = p.PropertyName,
            PropertyValue = p.ValueToReport,
            TimeOfSample = DateTime.UtcNow.ToString("s") + "Z",
            UncertaintyInMilliseconds = uncertaintyInMilliseconds,
        }).GroupBy(g => new { g.PropertyNamespace, g.PropertyName })
        .Select(i => i.ToList().First()).ToList();
    }
}
