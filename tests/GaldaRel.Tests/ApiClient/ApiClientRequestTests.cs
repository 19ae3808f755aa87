/*
 * Drives the generic ApiClient request pipeline end to end against a real HTTP server on the
 * loopback interface. TestApiClient turns the three TestApiEndpoint values into fluent requests.
 * The fixture starts a minimal ASP.NET Core app on a free port and writes its address and the
 * endpoint paths into in-memory configuration under ApiClients:TestApiClient. It then resolves the
 * client through UseApiClient and ApiClient. The tests check how RequestResponse reports success,
 * status code, response text, exception and deserialized result in four cases: a JSON answer, a
 * failing status, a 401 with a fallback model, and an endpoint absent from configuration.
 */
using System.Net;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Exceptions;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.ApiClient.Interfaces;
using GaldaRel.Tests.Support;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.ApiClient;

/// <summary>
/// The Endpoints section of the fixture's configuration has entries only for Model and Status;
/// NotConfigured has none.
/// </summary>
public enum TestApiEndpoint { Model, Status, NotConfigured }

/// <summary>
/// Target of the /model JSON answer; Name and Count are filled from the server's anonymous object.
/// </summary>
public class TestModel { public string Name { get; set; } public int Count { get; set; } }

public interface ITestApiClient : IApiClient
{
    Task<RequestResponse<TestModel>> ModelAsync();
    Task<RequestResponse<TestModel>> StatusAsync(int status);
    Task<RequestResponse<TestModel>> NotConfiguredAsync();
}

/// <summary>
/// Configured in the fixture under the section ApiClients:TestApiClient.
/// </summary>
public class TestApiClient : ApiClient<TestApiEndpoint>, ITestApiClient
{
    public TestApiClient(IServiceProvider serviceProvider) : base(serviceProvider) { }

    /// <summary>
    /// Sends count=3 as a query parameter. The server binds it to its count argument and answers
    /// Count 3, which the first test asserts.
    /// </summary>
    public Task<RequestResponse<TestModel>> ModelAsync() =>
        ClientRequest<TestModel>().WithQueryParameter("count", "3").GetAsync(TestApiEndpoint.Model);

    /// <summary>
    /// The number replaces {status} in the configured path status/{status}, so StatusAsync(404)
    /// requests /status/404 and the server answers with that status. OnNotAuthorized supplies the
    /// result used when the answer is 401.
    /// </summary>
    public Task<RequestResponse<TestModel>> StatusAsync(int status) =>
        ClientRequest<TestModel>().WithUrlParameter("status", $"{status}")
                                  .OnNotAuthorized(() => new TestModel { Name = "unauthorized" })
                                  .GetAsync(TestApiEndpoint.Status);

    /// <summary>
    /// No path is configured for this key; the test expects no status code and an
    /// ArgumentOutOfRangeException in the response.
    /// </summary>
    public Task<RequestResponse<TestModel>> NotConfiguredAsync() =>
        ClientRequest<TestModel>().GetAsync(TestApiEndpoint.NotConfigured);
}

/// <summary>
/// A loopback server and one client (its configuration lacks the endpoint NotConfigured, which costs one 3 s pause).
/// </summary>
public sealed class ApiClientFixture : IAsyncLifetime
{
    private WebApplication _server;
    private ServiceProvider _provider;
    public ITestApiClient Client { get; private set; }

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system pick a free port; the real address is read back after
        // the server starts.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _server = builder.Build();
        // int.Parse throws if count is missing or not numeric; the client always sends 3.
        _server.MapGet("/model", (string count) => Results.Json(new { Name = "lamp", Count = int.Parse(count) }));
        // Answers plain text with the status taken from the route, so tests can produce 404 and
        // 401 answers on demand.
        _server.MapGet("/status/{status:int}", (int status) => Results.Text("status text", statusCode: status));
        await _server.StartAsync();
        // The bound address is only known after StartAsync, so the configuration is built
        // afterwards with the first address as BaseUrl.
        var baseUrl = _server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiClients:TestApiClient:BaseUrl"] = baseUrl,
            ["ApiClients:TestApiClient:Endpoints:Model"] = "model",
            ["ApiClients:TestApiClient:Endpoints:Status"] = "status/{status}"
        }).Build();

        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration);
        // One client is resolved here and shared by every test of the class through IClassFixture.
        _provider = services.UseApiClient<ITestApiClient>().BuildServiceProvider();
        Client = _provider.ApiClient<ITestApiClient>();
    }

    public async Task DisposeAsync()
    {
        await _provider.DisposeAsync();
        await _server.DisposeAsync();
    }
}

public class ApiClientRequestTests : IClassFixture<ApiClientFixture>
{
    private readonly ITestApiClient _client;

    public ApiClientRequestTests(ApiClientFixture fixture) => _client = fixture.Client;

    [Fact]
    public async Task Request_ReachesServer_AndMapsStatusAndJsonModel()
    {
        // Success, status OK and no exception together describe a normal answer; Result() returns
        // the deserialized model.
        var response = await _client.ModelAsync();

        Assert.True(response.Success);
        Assert.Equal(HttpStatusCode.OK, response.RequestStatusCode);
        Assert.Null(response.RequestException);
        var model = response.Result();
        Assert.Equal("lamp", model.Name);
        Assert.Equal(3, model.Count);
    }

    [Fact]
    public async Task FailedStatus_IsUnsuccessful_WithStatusContentAndException()
    {
        // A 404 is not a success. The raw body is kept in RequestResponseContent and the exception
        // is an UnsuccessfullRequestException. Result() gives null because no fallback applies to
        // this status.
        var response = await _client.StatusAsync(404);

        Assert.False(response.Success);
        Assert.Equal(HttpStatusCode.NotFound, response.RequestStatusCode);
        Assert.Equal("status text", response.RequestResponseContent);
        Assert.IsType<UnsuccessfullRequestException>(response.RequestException);
        Assert.Null(response.Result());
    }

    [Fact]
    public async Task NotAuthorized_ResultIsTheConfiguredModel()
    {
        // A 401 still counts as unsuccessful, but Result() returns the model from OnNotAuthorized
        // instead of null.
        var response = await _client.StatusAsync(401);

        Assert.False(response.Success);
        Assert.Equal("unauthorized", response.Result().Name);
    }

    [Fact]
    public async Task EndpointMissingInSettings_FailsWithoutStatus()
    {
        // Without a configured path, the status code stays at its default 0 and the failure is
        // carried inside the response rather than thrown.
        var response = await _client.NotConfiguredAsync();

        Assert.False(response.Success);
        Assert.Equal((HttpStatusCode)0, response.RequestStatusCode);
        Assert.IsType<ArgumentOutOfRangeException>(response.RequestException);
    }
}
