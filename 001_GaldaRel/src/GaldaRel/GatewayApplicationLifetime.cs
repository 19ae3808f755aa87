/*
 * Runs once the host reports startup. It marks the backend as started, then registers two things
 * with the application-alive observer: a terminate callback, and the XML-RPC message handler as an
 * observed part with the value 10.
 */
using GaldaRel.Enums;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.DependencyInjection.ApplicationAlive;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.WebHost.Classes;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GaldaRel;

[AutoRegisterSingleton]
public class GatewayApplicationLifetime : ApplicationLifetimeServiceBase
{
    public GatewayApplicationLifetime(IServiceProvider serviceProvider)
      : base(serviceProvider)
    {
    }

    /// <summary>
    /// Blocks on the asynchronous send so the failure report finishes before the callback returns;
    /// the observer's message and exception are passed straight through.
    /// </summary>
    private void TerminateDelegate(string message, Exception exception) => this.ServiceProvider.GetRequiredService<IHConnectBackend>().SendRouterInformationAsync("Gateway terminating: Observer detected failure", message, null, exception).GetAwaiter().GetResult();

    public override void OnStarted()
    {
        IHConnectBackend requiredService = this.ServiceProvider.GetRequiredService<IHConnectBackend>();
        requiredService.IsApplicationStarted = true;
        IApplicationAliveStatus<ApplicationAliveParts> applicationAliveStatus = this.ServiceProvider.ApplicationAlive<ApplicationAliveParts>();
        applicationAliveStatus.AddTerminateCallback(new ApplicationTerminateCallbackDelegate(this.TerminateDelegate));
        applicationAliveStatus.AddObservedApplicationPart(ApplicationAliveParts.XmlRpcMessageHandler, 10);
    }
}
