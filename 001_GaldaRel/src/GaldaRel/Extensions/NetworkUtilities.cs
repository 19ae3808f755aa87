using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GaldaRel.Extensions;

/// <summary>
/// Network utilities
/// </summary>
public static class NetworkUtilities
{
    /// <summary>
    /// Gets my public ip address asynchornously using a 3rd party provider
    /// </summary>
    /// <returns></returns>
    public static async Task<IPAddress> GetPublicIPv4AddressAsync()
    {
        // The response body ends with a line break, which is stripped before parsing. A failed
        // request gives null, but a body that is not an address makes Parse throw.
        var content = await GetUrlContentAsStringAsync("http://ipv4.icanhazip.com/").ConfigureAwait(false);
        return content == null ? null : IPAddress.Parse(content.ReplaceLineEndings(""));
    }

    /// <summary>
    /// Gets the url content as string asynchronously
    /// </summary>
    /// <param name="url">The url.</param>
    /// <returns></returns>
    public static async Task<string> GetUrlContentAsStringAsync(string url)
    {
        var result = string.Empty;
        // A non-success HTTP status does not throw, so the error body is returned as is. Only
        // exceptions map to null.
        try
        {
            using var httpClient = new HttpClient();
            using var httpResonse = await httpClient.GetAsync(url).ConfigureAwait(false);
            result = await httpResonse.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception)
        {
            return null;
        }

        return result;
    }

    /// <summary>
    /// Gets this server's local ip address synchronously via a socket connection.
    /// </summary>
    /// <returns>An ip address</returns>
    public static IPAddress GetLocalIPv4AddressRequiresInternet()
    {
        try
        {
            using var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
            // Connecting a UDP socket sends no packets; it only selects a route. LocalEndPoint
            // therefore shows the interface used toward the internet, and without a route the
            // method returns null.
            sock.Connect("8.8.8.8", 65530);
            return sock.LocalEndPoint is not IPEndPoint endPoint ? throw new InvalidOperationException($"Error occurred casting {sock.LocalEndPoint} to IPEndPoint") : endPoint.Address;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
