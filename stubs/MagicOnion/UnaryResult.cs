// Stands in for MagicOnion's MagicOnion.IService<T> and UnaryResult<T> (MagicOnion is not served
// here): the marker of a remote service interface, and the awaitable result of one remote call.
using System.Runtime.CompilerServices;

namespace MagicOnion;

/// <summary>Marks TSelf as a remote service interface that MagicOnionClient.Create can proxy.</summary>
public interface IService<TSelf>
{
}

/// <summary>The pending response of one unary remote call; await it for the response.</summary>
public readonly struct UnaryResult<TResponse>
{
    private readonly Task<TResponse>? _response;

    public UnaryResult(TResponse response)
    {
        _response = Task.FromResult(response);
    }

    public UnaryResult(Task<TResponse> response)
    {
        _response = response ?? throw new ArgumentNullException(nameof(response));
    }

    public TaskAwaiter<TResponse> GetAwaiter() => (_response ?? Task.FromResult(default(TResponse)!)).GetAwaiter();
}
