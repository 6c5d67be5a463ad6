using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>The stand-in application server from the test output, on a free loopback port with a fresh database.</summary>
public sealed class AppServerProcess : IDisposable
{
    public readonly string Port;
    readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    Process process;

    public AppServerProcess()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        Start();
    }

    public void Start()
    {
        process = Process.Start("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "AppServer.dll"), Port, database });
        // Retries every 100 ms; after 200 failed attempts, about 20 seconds, the SocketException
        // reaches the caller.
        for (int attempt = 0; ; attempt++)
            try
            {
                using var probe = new TcpClient("localhost", int.Parse(Port));
                return;
            }
            catch (SocketException) when (attempt < 200)
            {
                Thread.Sleep(100);
            }
    }

    public void Kill()
    {
        process.Kill();
        process.WaitForExit();
    }

    public void Dispose()
    {
        Kill();
        File.Delete(database);
    }
}
