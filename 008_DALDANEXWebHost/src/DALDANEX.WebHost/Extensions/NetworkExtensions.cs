/*
 * Extension methods on strings for IPv4 handling. One checks that a string is a dotted four-part
 * IPv4 address and hands back the parsed value. The other asks DNS about a hostname and keeps its
 * first IPv4 result, reporting failure through a message instead of throwing.
 */
using System.Net;
using System.Net.Sockets;

namespace DALDANEX.WebHost.Extensions;

public static class NetworkExtensions
{
    /// <summary>
    /// Indicates if the string is an ipv4 address in dotted notation
    /// </summary>
    public static bool IsIpV4Address(this string address, out IPAddress ipAddress)
    {
        ipAddress = null;

        var trimmed = address?.Trim() ?? "";
        if (trimmed.Count(c => c == '.') != 3 || !IPAddress.TryParse(trimmed, out var parsed) || parsed.AddressFamily != AddressFamily.InterNetwork)
        {
            return false;
        }

        ipAddress = parsed;
        return true;
    }

    /// <summary>
    /// Resolves the first ipv4 address of the hostname
    /// </summary>
    public static bool ResolveIpAddressByHostname(this string hostname, out IPAddress address, out string failureMessage)
    {
        address = null;
        failureMessage = null;

        try
        {
            // IPv6 results are skipped, so a host that resolves only to IPv6 reaches the failure
            // message below.
            address = Dns.GetHostAddresses(hostname).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (address != null)
            {
                return true;
            }

            failureMessage = $"Unable to resolve an ipv4 address of hostname '{hostname}'";
            return false;
        }
        catch (Exception ex)
        {
            // Lookup errors, such as an unknown host, end here with the exception text appended.
            failureMessage = $"Unable to resolve an ipv4 address of hostname '{hostname}': {ex.Message}";
            return false;
        }
    }
}
