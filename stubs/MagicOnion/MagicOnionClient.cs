// Stands in for MagicOnion's client, MagicOnion.Client.MagicOnionClient (MagicOnion is not served
// here). Create<T> returns a proxy of the service interface T whose every method makes one unary
// gRPC call over the given channel (Grpc.Core's Channel or any other ChannelBase):
//   method path   "/{T's simple name}/{method name}"
//   request body  a MessagePack array holding the arguments, each written as its declared type
//   response body the MessagePack form of X for a method returning UnaryResult<X>
// (MessagePack's contractless standard resolver, so [MessagePackObject] types keep their keys).
// A server answering this protocol must be running at the channel's target; when none is
// configured or reachable the awaited call fails with an InvalidOperationException that says so.
using System.Reflection;
using Grpc.Core;
using MessagePack;
using MessagePack.Resolvers;

namespace MagicOnion.Client;

public static class MagicOnionClient
{
    internal static readonly MessagePackSerializerOptions SerializerOptions =
        MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolver.Instance);

    public static T Create<T>(ChannelBase channel) where T : class, IService<T>
    {
        ArgumentNullException.ThrowIfNull(channel);
        if (!typeof(T).IsInterface)
            throw new ArgumentException($"{typeof(T)} is not an interface.", nameof(T));
        var proxy = DispatchProxy.Create<T, ServiceProxy>();
        var state = (ServiceProxy)(object)proxy;
        state.Invoker = channel.CreateCallInvoker();
        state.Target = channel.Target;
        state.ServiceName = typeof(T).Name;
        return proxy;
    }
}

/// <summary>The proxy behind MagicOnionClient.Create: turns each interface call into a unary gRPC call.</summary>
public class ServiceProxy : DispatchProxy
{
    private static readonly Marshaller<byte[]> Bytes = Marshallers.Create(b => b, b => b);
    private static readonly MethodInfo CallMethod = typeof(ServiceProxy).GetMethod(nameof(Call), BindingFlags.NonPublic | BindingFlags.Instance)!;

    internal CallInvoker Invoker = null!;
    internal string Target = "";
    internal string ServiceName = "";

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        ArgumentNullException.ThrowIfNull(targetMethod);
        var returnType = targetMethod.ReturnType;
        if (!returnType.IsGenericType || returnType.GetGenericTypeDefinition() != typeof(UnaryResult<>))
            throw new NotSupportedException($"{ServiceName}.{targetMethod.Name}: only methods returning UnaryResult<T> can be called remotely.");
        var responseType = returnType.GetGenericArguments()[0];
        return CallMethod.MakeGenericMethod(responseType).Invoke(this, new object?[] { targetMethod, args ?? Array.Empty<object?>() });
    }

    private UnaryResult<TResponse> Call<TResponse>(MethodInfo method, object?[] args)
    {
        return new UnaryResult<TResponse>(CallAsync<TResponse>(method, args));
    }

    private async Task<TResponse> CallAsync<TResponse>(MethodInfo method, object?[] args)
    {
        if (string.IsNullOrWhiteSpace(Target))
            throw new InvalidOperationException($"No team server is configured: {ServiceName}.{method.Name} needs the address of a server.");

        var request = SerializeArguments(method.GetParameters(), args);
        var grpcMethod = new Method<byte[], byte[]>(MethodType.Unary, ServiceName, method.Name, Bytes, Bytes);
        byte[] response;
        try
        {
            response = await Invoker.AsyncUnaryCall(grpcMethod, null, new CallOptions(), request).ResponseAsync.ConfigureAwait(false);
        }
        catch (RpcException ex) when (ex.StatusCode is StatusCode.Unavailable or StatusCode.DeadlineExceeded)
        {
            throw new InvalidOperationException($"The team server at '{Target}' could not be reached ({ServiceName}.{method.Name}): {ex.Status.Detail}", ex);
        }
        return MessagePackSerializer.Deserialize<TResponse>(response, MagicOnionClient.SerializerOptions);
    }

    internal static byte[] SerializeArguments(ParameterInfo[] parameters, object?[] args)
    {
        var buffer = new System.Buffers.ArrayBufferWriter<byte>();
        var writer = new MessagePackWriter(buffer);
        writer.WriteArrayHeader(parameters.Length);
        for (var i = 0; i < parameters.Length; i++)
            MessagePackSerializer.Serialize(parameters[i].ParameterType, ref writer, i < args.Length ? args[i] : null, MagicOnionClient.SerializerOptions);
        writer.Flush();
        return buffer.WrittenSpan.ToArray();
    }
}
