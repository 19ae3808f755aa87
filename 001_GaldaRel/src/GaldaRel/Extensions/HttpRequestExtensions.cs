/*
 * Decides whether an incoming HTTP request may be treated as local. It compares the connection's
 * remote address with the local address, with loopback, and with an optional list of extra
 * sources, each of which may be an IP literal or a hostname. Addresses are compared as strings
 * after the IPv4-mapped IPv6 prefix is removed. Each decision is traced through a logger taken
 * from the request's services.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Extensions;

/// <summary>
/// Extensions for the <see cref="HttpRequest"/>
/// </summary>
public static class HttpRequestExtensions
{
    private static ICollection<IPAddress> IpAdressesOfHost(string hostname)
    {
        var host = System.Net.Dns.GetHostEntry(hostname);
        return host.AddressList;
    }
    /// <summary>
    /// Determines whether the specified request is local.
    /// </summary>
    /// <param name="req">The request.</param>
    /// <param name="allowedSources">The allowed sources.</param>
    /// <returns>
    ///   <c>true</c> if the specified request is local; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsLocal(this HttpRequest req, params string[] allowedSources)
    {
        var connection = req.HttpContext.Connection;
        var logger = req.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
            .CreateLogger(typeof(HttpRequestExtensions));
        string remoteIpAddress = connection.RemoteIpAddress?.ToString().Replace("::ffff:", "") ?? "";
        logger.LogTrace("Check if request is local request from '{Remote}'", remoteIpAddress);
        List<string> allowed = new();
        if (allowedSources is {Length: > 0})
        {
            // Null and empty entries are dropped, so a sources list holding only blanks behaves
            // like no list at all.
            allowed.AddRange(allowedSources.Where(i => !string.IsNullOrEmpty(i)).ToList());
        }
        

        // When there is no remote address, the request counts as local only if the local address
        // is also missing.
        if (string.IsNullOrEmpty(remoteIpAddress) || connection.RemoteIpAddress == null)
        {
            logger.LogTrace("Allow from same system: {Allow}", connection.LocalIpAddress == null);
            return connection.LocalIpAddress == null;
        } 
        
        // When the remote address is known but there is no local address, only loopback is
        // accepted.
        if (connection.LocalIpAddress == null)
        {
            var isLoopback = IPAddress.IsLoopback(connection.RemoteIpAddress);
            logger.LogTrace("Allow from loopback: {Allow}", isLoopback);
            return isLoopback;
        }

        if (remoteIpAddress.Equals(connection.LocalIpAddress?.ToString().Replace("::ffff:", "") ?? ""))
        {
            logger.LogTrace("Allow from self: {Allow}", true);
            return true;
        }

        // An empty source list rejects the request here, so the loopback check at the end is
        // reached only when sources were given and none of them matched.
        if (!allowed.Any())
        {
            logger.LogWarning("Request not originated from local system and no additional addresses configured. Unauthorized");
            return false;
        }

        foreach (var source in allowed)
        {
            logger.LogTrace("Checking additional source '{Source}'", source);
            // Entries that do not parse as IP addresses are treated as hostnames and resolved
            // through DNS, and a match on any resolved address allows the request.
            if (!IPAddress.TryParse(source, out IPAddress sourceAddress))
            {
                var ips = IpAdressesOfHost(source);
                logger.LogTrace("Hostname parsed to ip addresses '{Ips}'", string.Join(",", ips.Select(item => item.ToString())));
                if (IpAdressesOfHost(source).Any(item => item.ToString().Replace("::ffff:", "").Equals(remoteIpAddress)))
                {
                    logger.LogTrace("Ip address allowed by host. OK");
                    return true;
                }

                logger.LogWarning("Not allowed. Checking for more addresses");
                continue;
            }

            if (!remoteIpAddress.Equals(sourceAddress.ToString().Replace("::ffff:", "")))
            {
                logger.LogWarning("Not allowed. Checking for more addresses");
                continue;
            }
            logger.LogTrace("Source is explicitly allowed. Ok");
            return true;
        }

        if (IPAddress.IsLoopback(connection.RemoteIpAddress))
        {
            logger.LogTrace("Allow from loopback: {Allow}", true);
            return true;
        }
        logger.LogWarning("Source is not allowed. Unauthorized");
        return false;
    }
}
