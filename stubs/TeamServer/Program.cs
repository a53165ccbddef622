// The team server's stand-in (the MagicOnion servers of team collaboration, the model library and
// the licence, which these machines lack). Listens at the "CooperationAddress" app setting
// (host:port, appsettings.config beside this program) or at the address given as first argument,
// and keeps what it is sent in teamserver.json in its own folder.
//   dotnet run --project stubs/TeamServer [-- 127.0.0.1:5050]
using Grpc.Core;
using MelveRel.AppFrame.Core;
using MelveRel.Collaboration.Model;
using MelveRel.Modelib.Common;
using MelveRel.TeamServer;

var address = args.Length > 0 ? args[0] : Configuration.AppSettings["CooperationAddress"];
if (string.IsNullOrWhiteSpace(address) || !address.Contains(':'))
{
    Console.Error.WriteLine("Give the address to listen at (host:port) as argument or as the CooperationAddress app setting.");
    return 1;
}
var host = address[..address.LastIndexOf(':')];
var port = int.Parse(address[(address.LastIndexOf(':') + 1)..]);
var store = TeamStore.Load(Path.Combine(AppContext.BaseDirectory, "teamserver.json"));
var server = new Server(new[]
{
    new ChannelOption("grpc.max_receive_message_length", 16 * 1024 * 1024),
    new ChannelOption("grpc.max_send_message_length", 16 * 1024 * 1024),
})
{
    Services =
    {
        ServiceHost.Bind<ICollaborationService>(new CollaborationHandler(store)),
        ServiceHost.Bind<ICommunicationService>(new ModelibHandler(store)),
        ServiceHost.Bind<IAuthorityCommunicateService>(new LicenceHandler()),
    },
    Ports = { new ServerPort(host, port, ServerCredentials.Insecure) },
};
server.Start();
Console.WriteLine($"Team server stand-in listening at {host}:{port}; data in {store.FileName}. Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
await server.ShutdownAsync();
return 0;
