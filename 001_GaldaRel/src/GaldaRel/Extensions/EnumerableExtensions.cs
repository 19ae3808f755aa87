using GaldaRel.Homematic;
using GaldaRel.Homematic.Entities;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for some enumerable types 
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Adds the <see cref="IgnoredDeviceChannel"/> interface to the list, only when it is not already available.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <param name="device">The device.</param>
    /// <param name="channelName">Name of the channel.</param>
    /// <param name="reason">The reason.</param>
    /// <param name="replaceExisting">Tells whether an existing entry should be replaced</param>
    /// <returns>A List containing <see cref="IgnoredDeviceChannel"/> entries</returns>
    public static List<IgnoredDeviceChannel> Add(this List<IgnoredDeviceChannel> list, Device device, string channelName,
        IgnoredDeviceChannelReason reason, bool replaceExisting = false)
    {
        // Channel names match ignoring case. An existing entry is left alone unless
        // replaceExisting is set; then every match gets the new reason but keeps its Device. The
        // same list is always returned.
        if (list.Any(item => item.RealChannelname.Equals(channelName, StringComparison.OrdinalIgnoreCase)))
        {
            if (!replaceExisting) return list;
            foreach (var ignoredChannel in list.Where(item => item.RealChannelname.Equals(channelName,
                         StringComparison.OrdinalIgnoreCase)))
            {
                ignoredChannel.IgnoreReasonValue = reason;
            }
            return list;
        }
        list.Add(new IgnoredDeviceChannel {Device = device, IgnoreReasonValue = reason, RealChannelname = channelName});
        return list;
    }

    /// <summary>
    /// Aggregates the strings seperated by given seperator.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <param name="seperator">The seperator.</param>
    /// <returns></returns>
    public static string AggregateWithSeperator(this IEnumerable<string> list, string seperator = ",")
    {
        // A null list gives an empty string. Example: ["a","b","c"] with the default separator
        // gives "a,b,c".
        return list == null ? string.Empty : list.Aggregate(string.Empty, (current, entry) => current + ((string.IsNullOrEmpty(current) ? "" : seperator) + entry));
    }
}
