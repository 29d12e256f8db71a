/*
 * Runs one update server process for every test class in the Server collection. The server build
 * is located relative to the test binaries, and a free loopback port is chosen. The fixture then
 * starts the server with that port and its seed file, and polls until the API answers. Dispose
 * stops it once all those tests are done.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Installer.Client.ApiClient;
using Xunit;

namespace Installer.Tests;

/// <summary>Starts stubs/UpdateServer with its seed on a free loopback port, and stops it after the tests</summary>
public class ServerFixture : IDisposable
{
    private readonly Process _server;
    public Connection Conn { get; }

    public ServerFixture()
    {
        // tests/Installer.Tests/bin/{Configuration}/net48
        var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
        // Five parents climb from net48 through the configuration, bin, Installer.Tests and tests
        // folders to the repository root.
        var root = bin.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        // bin.Parent.Name is the test build's configuration, so the server is taken from the build
        // with the same configuration.
        var dll = Path.Combine(root, "stubs", "UpdateServer", "bin", bin.Parent.Name, "net10.0", "UpdateServer.dll");
        var seed = Path.Combine(root, "stubs", "UpdateServer", "seed.json");

        // Binding port 0 lets the system pick a free port; the listener is stopped so the server
        // can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var url = $"http://127.0.0.1:{port}";
        _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url} --seed \"{seed}\"")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        // Output and error are read asynchronously and dropped, so full pipe buffers cannot block
        // the server's writes.
        _server.OutputDataReceived += (_, _) => { };
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        Conn = new Connection { Url = url + "/api" };

        // Polls up to 150 times, 200 ms apart (about 30 seconds), until listing channels succeeds,
        // and carries on even if it never does.
        for (var i = 0; i < 150 && ApiChannel.GetAllChannels(Conn).Result.Code != ResultType.Success; i++)
            Thread.Sleep(200);
    }

    public void Dispose()
    {
        // Kills the server only if it is still running.
        if (!_server.HasExited) _server.Kill();
    }
}

/// <summary>
/// Binds the "Server" collection name to the fixture, so its classes share one instance and run
/// without parallelism.
/// </summary>
[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}
