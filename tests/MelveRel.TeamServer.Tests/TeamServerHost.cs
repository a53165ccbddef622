/*
 * Starts a gRPC server in process on loopback with port 0, so the OS picks a free port. The server
 * is backed by a TeamStore loaded from a JSON file in a new temp folder. All three handlers share
 * that store. Address is built only after Start. Dispose shuts the server down before deleting the
 * folder.
 */
using Grpc.Core;
using MelveRel.AppFrame.Core;
using MelveRel.Collaboration.Model;
using MelveRel.Modelib.Common;

namespace MelveRel.TeamServer.Tests;

/// <summary>The team server stand-in, started in this process as its Program starts it, on a free loopback port with a store of its own.</summary>
public sealed class TeamServerHost : IDisposable
{
    private readonly Server server;
    private readonly string folder;

    public TeamServerHost()
    {
        folder = Path.Combine(Path.GetTempPath(), "teamserver-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Store = TeamStore.Load(Path.Combine(folder, "teamserver.json"));
        server = new Server
        {
            Services =
            {
                ServiceHost.Bind<ICollaborationService>(new CollaborationHandler(Store)),
                ServiceHost.Bind<ICommunicationService>(new ModelibHandler(Store)),
                ServiceHost.Bind<IAuthorityCommunicateService>(new LicenceHandler()),
            },
            Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) },
        };
        server.Start();
        Address = "127.0.0.1:" + server.Ports.First().BoundPort;
    }

    public TeamStore Store { get; }

    public string Address { get; }

    public void Dispose()
    {
        // Waiting for shutdown before deleting means no handler is still using the store's folder
        // when it is removed.
        server.ShutdownAsync().Wait();
        Directory.Delete(folder, true);
    }
}
