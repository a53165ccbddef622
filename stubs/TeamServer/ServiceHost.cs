// Part of the team server's stand-in (the MagicOnion team/model-library/licence servers that these
// machines lack). Serves the protocol of stubs/MagicOnion's client: a unary gRPC method
// "/{interface simple name}/{method name}" whose request is a MessagePack array of the arguments,
// each in its declared type, and whose response is the MessagePack form of the result.
// A handler object answers a call with its public method of the same name; a method that no
// handler holds answers "unimplemented".
using System.Reflection;
using Grpc.Core;
using MessagePack;
using MessagePack.Resolvers;

namespace MelveRel.TeamServer;

public static class ServiceHost
{
    private static readonly MessagePackSerializerOptions Options =
        MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolver.Instance);
    private static readonly Marshaller<byte[]> Bytes = Marshallers.Create(b => b, b => b);

    /// <summary>Binds every method of the service interface TService to the handler's method of the same name.</summary>
    public static ServerServiceDefinition Bind<TService>(object handler)
    {
        var builder = ServerServiceDefinition.CreateBuilder();
        var service = typeof(TService).Name;
        foreach (var method in typeof(TService).GetMethods())
        {
            var parameters = method.GetParameters();
            var target = handler.GetType().GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance);
            var grpcMethod = new Method<byte[], byte[]>(MethodType.Unary, service, method.Name, Bytes, Bytes);
            builder.AddMethod(grpcMethod, (request, context) =>
            {
                if (target == null)
                    throw new RpcException(new Status(StatusCode.Unimplemented, $"{service}.{method.Name} is not served by this stand-in."));
                var args = ReadArguments(request, parameters);
                object? result;
                lock (handler)
                {
                    result = target.Invoke(handler, args);
                }
                var resultType = method.ReturnType.GetGenericArguments()[0];
                return Task.FromResult(MessagePackSerializer.Serialize(resultType, result, Options));
            });
        }
        return builder.Build();
    }

    private static object?[] ReadArguments(byte[] request, ParameterInfo[] parameters)
    {
        var reader = new MessagePackReader(request);
        var count = reader.ReadArrayHeader();
        var args = new object?[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
            args[i] = i < count ? MessagePackSerializer.Deserialize(parameters[i].ParameterType, ref reader, Options) : parameters[i].DefaultValue;
        return args;
    }
}
