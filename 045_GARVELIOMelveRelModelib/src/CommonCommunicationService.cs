/*
 * Returns a shared MagicOnion client for the communication service, connected over an insecure
 * gRPC channel to the server address in local configuration. The client and its address sit in
 * static fields, so every caller gets the same instance until that address changes.
 */
using MelveRel.Modelib.Common;
using Grpc.Core;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Modelib.ViewModels;

namespace GARVELIO.MelveRel.Modelib;

public class CommonCommunicationService
{
    private static ICommunicationService client;

    /// <summary>
    /// The address the client was made for: a changed 模型库配置 address gets a new client.
    /// </summary>
    private static string clientAddress;

    public static ICommunicationService GetClient()
    {
        var serverIp = LocalConfiger.Instance().ModelibServerConfig.IPAddress;

        // The client is built on first use, and again whenever the configured address differs from
        // the one stored with it.
        if (client == null || clientAddress != serverIp)
        {
            clientAddress = serverIp;
            // Both message limits are 1024 * 1024 * 16 = 16,777,216 bytes, which is 16 MiB each
            // way.
            client = MagicOnion.Client.MagicOnionClient.Create<ICommunicationService>(
                new Channel(serverIp, ChannelCredentials.Insecure, new[]
                    { new ChannelOption("grpc.max_receive_message_length", 1024 * 1024 * 16) ,new ChannelOption("grpc.max_send_message_length", 1024 * 1024 * 16) }));
            return client;
        }

        return client;

    }
}
