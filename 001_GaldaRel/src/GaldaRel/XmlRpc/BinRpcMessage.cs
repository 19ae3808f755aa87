namespace GaldaRel.XmlRpc;

/// <summary>
/// A BIN-RPC message: a request (<see cref="BinRpcRequest"/>) or a response (<see cref="BinRpcResponse"/>).
/// Values are <see cref="int"/>, <see cref="bool"/>, <see cref="string"/>, <see cref="double"/>,
/// arrays (<see cref="List{T}"/> of <see cref="object"/>) and structs (<see cref="Dictionary{TKey,TValue}"/> of string and object).
/// </summary>
public abstract class BinRpcMessage
{
}
