using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The stand-ins of stubs/ as their build output has them (the solution builds them with the tests),
/// each copied to a folder of its own so that its store there is the test's.
/// </summary>
internal static class StandIns
{
    /// <summary>A copy of stubs/&lt;name&gt;'s build output, of the same configuration and framework as these tests.</summary>
    public static string Copy(string name)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        string output = Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."), AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "MelveRel.slnx"))) dir = dir.Parent!;
        string source = Path.Combine(dir.FullName, "stubs", name, output);
        string target = Directory.CreateTempSubdirectory("standin-" + name + "-").FullName;
        foreach (var file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }
        return target;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>stubs/ReqManager with a new store, started on a free port of this machine; url is its address.</summary>
    public static Process StartReqManager(out string url)
    {
        int port = FreePort();
        url = $"http://127.0.0.1:{port}";
        string folder = Copy("ReqManager");
        // A new store: the one of the build output, if it has been run there, is left behind.
        File.Delete(Path.Combine(folder, "reqmanager.json"));
        return StartServer(Path.Combine(folder, "MelveRel.ReqManager"), port, url);
    }

    /// <summary>stubs/DesignReport started on a free port of this machine; url is its address.</summary>
    public static Process StartDesignReport(out string url)
    {
        int port = FreePort();
        url = $"http://127.0.0.1:{port}";
        return StartServer(Path.Combine(Copy("DesignReport"), "MelveRel.DesignReport"), port, url);
    }

    /// <summary>Starts a server stand-in's program with its arguments and waits until the port answers.</summary>
    public static Process StartServer(string program, int port, params string[] arguments)
    {
        var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, UseShellExecute = false })!;
        for (int i = 0; i < 200; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return process;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        process.Kill();
        throw new InvalidOperationException(program + " did not start listening");
    }
}
