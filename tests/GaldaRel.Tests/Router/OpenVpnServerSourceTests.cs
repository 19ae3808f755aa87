using System.Net;
using GaldaRel.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Router;

/// <summary>
/// The rule of UpdateClients/UpdateOpenVpnClients (else 401): a request from the OpenVPN server's source address or a local one.
/// Every loopback address counts as local, so a refused request cannot come over loopback: the addresses are set directly.
/// </summary>
public class OpenVpnServerSourceTests
{
    [Theory]
    [InlineData("192.0.2.10", false)]
    [InlineData("192.0.2.4", true)]
    [InlineData("127.0.0.5", true)]
    public void OnlyTheConfiguredSourceAndLocalAddressesMayTriggerTheClientUpdate(string remoteAddress, bool allowed)
    {
        var context = new DefaultHttpContext { RequestServices = new ServiceCollection().AddLogging().BuildServiceProvider() };
        context.Connection.RemoteIpAddress = IPAddress.Parse(remoteAddress);
        context.Connection.LocalIpAddress = IPAddress.Loopback;

        Assert.Equal(allowed, context.Request.IsLocal("192.0.2.4"));
    }
}
