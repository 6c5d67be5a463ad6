/*
 * Relays each connection accepted on its own loopback port to the server port, passing client
 * bytes straight through and server bytes chunk by chunk. While DropNextReply is set, the next
 * chunk read from the server is thrown away and both sockets are closed. The request has then
 * reached the server, but the caller never sees its reply.
 */
using System.Net;
using System.Net.Sockets;

/// <summary>A loopback relay to the server that, once DropNextReply is set, cuts the link in place of the next reply.</summary>
public sealed class DroppingLink : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    /// <summary>
    /// Volatile because the test thread sets it while relay tasks read and clear it.
    /// </summary>
    public volatile bool DropNextReply;
    public string Port => ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

    public DroppingLink(string serverPort)
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                // Each accepted client gets its own server connection, so a gateway that
                // reconnects after a drop gets a fresh relay.
                TcpClient client = await listener.AcceptTcpClientAsync(), server = new TcpClient("localhost", int.Parse(serverPort));
                _ = client.GetStream().CopyToAsync(server.GetStream());
                _ = Task.Run(async () =>
                {
                    var buffer = new byte[65536];
                    for (int read; (read = await server.GetStream().ReadAsync(buffer)) > 0; )
                    {
                        // Checked once per read of up to 64 KiB, so the flag drops only the first
                        // chunk of a reply, and the connection ends there.
                        if (DropNextReply)
                        {
                            DropNextReply = false;
                            client.Close();
                            server.Close();
                            return;
                        }
                        await client.GetStream().WriteAsync(buffer.AsMemory(0, read));
                    }
                });
            }
        });
    }

    public void Dispose() => listener.Stop();
}
