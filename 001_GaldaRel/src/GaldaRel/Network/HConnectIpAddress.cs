/*
 * Parses an "address" or "address:port" string into a validated IPv4 address object. Failures
 * never throw to the caller: they return an instance with IsValid false and a ValidationResult
 * prefixed by the rejected input. Checks run in order: port flags, colon count, port presence,
 * port parse and sign, then address parse and loopback. The case-insensitive host name
 * "DockerHost" is special: the dockerHost argument becomes the target address and ListenIpAddress
 * becomes the first address DNS resolves for the local host name.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace GaldaRel.Network;
using System;

public class HConnectIpAddress
{
    public Boolean IsValid { get; }

    public String ValidationResult { get; }

    public IPAddress IpAddress { get; private set; }

    public IPAddress ListenIpAddress { get; set; }

    public String IpAddressString { get; private set; }

    public String IpAddressAndPortString { get; private set; }

    public Int32 Port { get; private set; }

    public Boolean HasPort { get; private set; }

    /// <summary>
    /// Success constructor; the factory fills the address properties afterwards.
    /// </summary>
    private HConnectIpAddress()
    {
        this.IsValid = true;
        this.ValidationResult = "OK";
    }

    /// <summary>
    /// Failure constructor; for input "abc" the message reads "abc: " followed by the reason.
    /// </summary>
    private HConnectIpAddress(String ipAddressString, String validationResult)
    {
        this.IsValid = false;
        this.ValidationResult = ipAddressString + ": " + validationResult;
    }

    public static HConnectIpAddress ValidateAndCreateIpV4(String fromString, String dockerHost, Boolean allowPort = true, Boolean forcePort = false, Boolean allowLocal = true)
    {
        try
        {
            if (forcePort && !allowPort)
                return new HConnectIpAddress(fromString, "Ports not allowed, but forced with parameter allowPort");

            // Splitting on ':' rejects any IPv6 literal with two or more colons as having too many
            // ':'.
            var split = fromString.Split(':');

            if (split.Length > 2)
                return new HConnectIpAddress(fromString, "Invalid IP address. Too many ':' specified");

            // The non-short-circuit & evaluates both operands, which gives the same result as &&
            // here.
            if (split.Length == 1 & forcePort)
                return new HConnectIpAddress(fromString, "No port specified. Use ipAddress:port");

            if (split.Length > 1 && !allowPort)
                return new HConnectIpAddress(fromString, "Port specified, but not allowed");

            var hasPort = split.Length > 1;

            Int32 port = 0;

            if (hasPort)
            {
                if (!Int32.TryParse(split[1], out port))
                {
                    return new HConnectIpAddress(fromString, "Invalid port specified. Must be an integer");
                }

                // Only a lower bound applies, so accepted ports run from 1 to Int32.MaxValue;
                // without a port, Port stays 0.
                if (port <= 0)
                {
                    return new HConnectIpAddress(fromString, "Invalid port specified. Must be greater 0");
                }
            }

            // This branch skips the allowLocal check and never sets IpAddressString, which keeps
            // its default null.
            if (split[0].Equals("DockerHost", StringComparison.OrdinalIgnoreCase))
            {
                var myHost = Dns.GetHostName();
                // Takes the first resolved entry whatever its family; an empty address list throws
                // and the catch below turns that into an invalid result.
                var myIPAddress = Dns.GetHostEntry(myHost).AddressList[0].ToString();

                var result = new HConnectIpAddress();
                result.ListenIpAddress = IPAddress.Parse(myIPAddress);
                result.Port = port;

                // On failure the message is prefixed with dockerHost rather than fromString.
                if (!IPAddress.TryParse(dockerHost, out var dockerIpAddress))
                    return new HConnectIpAddress(dockerHost, "Invalid DockerHost IP address. String is not a IP address");
                
                result.IpAddress = dockerIpAddress;
                result.HasPort = hasPort;
                result.IpAddressAndPortString = hasPort ? $"{dockerIpAddress}:{port}" : $"{dockerIpAddress}";

                return result;
            }

            if (!IPAddress.TryParse(split[0], out var ipAddress))
                return new HConnectIpAddress(fromString, "Invalid IP address. String is not a IP address");

            if (!allowLocal && ipAddress.Equals(new IPAddress([127, 0, 0, 1])))
                return new HConnectIpAddress(fromString, "Invalid IP address. Local addresses not allowed");

            // For input with port 8080, Port is 8080, HasPort is true and IpAddressAndPortString
            // is the address followed by ":8080"; without a port only the address is used.
            return new HConnectIpAddress
            {
                IpAddress = ipAddress, 
                ListenIpAddress = ipAddress,
                IpAddressString = ipAddress.ToString(), 
                HasPort = hasPort, 
                IpAddressAndPortString = hasPort ? $"{ipAddress}:{port}" : $"{ipAddress}", 
                Port = port
            };

        }
        catch (Exception ex)
        {
            // Any exception, such as a null fromString or a DNS failure, becomes an invalid result
            // carrying the exception message.
            return new HConnectIpAddress(fromString, "Unable to handle ip address: " + ex.Message);
        }

    }
}
