using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.WebHost.Classes;
using GaldaRel;
using Serilog;

var builder = DaldanexWebHostBuilder.CreateBuilder(args)
    .AddSerilog()
    .UseCertificate(out _)
    .AddControllers();

builder.Services.UseAutoRegistration();

var network = GatewayNetworkConfiguration.FromConfigurationSection(builder.Services, builder.Configuration, "Network", Log.Logger);

await builder.BuildApp(bindings: network.Bindings)
    .MapControllers()
    .RunAsync();
