namespace GaldaRel.XmlRpc;

/// <summary>
/// Handles the BIN-RPC requests received by a <see cref="BinRpcServer"/> the way a Homematic callback server does:
/// <c>system.listMethods</c> lists the supported methods, <c>listDevices</c> returns no known devices,
/// <c>system.multicall</c> one empty result per call, and every other method (<c>event</c>, <c>newDevices</c>, …) an empty result.
/// </summary>
public class BinRpcDefaultRequestHandler
{
    private static readonly string[] SupportedMethods =
        ["system.listMethods", "system.multicall", "event", "listDevices", "newDevices", "deleteDevices", "updateDevice"];

    /// <summary>
    /// Handles a received request and returns the response to send.
    /// </summary>
    public Task<BinRpcResponse> ProcessRequestAsync(BinRpcRequest request) => HandleRequestAsync(request);

    protected virtual Task<BinRpcResponse> HandleRequestAsync(BinRpcRequest request)
    {
        object result = request.Method switch
        {
            "system.listMethods" => SupportedMethods.Cast<object>().ToList(),
            "listDevices" => new List<object>(),
            "system.multicall" => (request.Parameters.FirstOrDefault() as IEnumerable<object> ?? [])
                .Select(_ => (object)new List<object> { string.Empty })
                .ToList(),
            _ => string.Empty
        };

        return Task.FromResult(new BinRpcResponse { Result = result });
    }
}
