// Stand-in for the Photon PUN client: the TCP link to the game server stand-in, one JSON object a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

internal class PhotonConnection
{
    public readonly ConcurrentQueue<JsonObject> incoming = new();
    public readonly string address;

    /// <summary>
    /// Always TCP, where PUN connects over UDP unless set otherwise.
    /// </summary>
    private readonly TcpClient tcp = new TcpClient();
    private Stream stream;
    private Timer pingTimer;
    private volatile bool closed;

    public PhotonConnection(string address, string version)
    {
        this.address = address;
        new Thread(() => Run(version)) { IsBackground = true }.Start();
    }

    private void Run(string version)
    {
        try
        {
            int colon = address.LastIndexOf(':');
            tcp.NoDelay = true;
            tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            lock (tcp)
            {
                stream = tcp.GetStream();
            }
            Send(new JsonObject { ["op"] = "hello", ["version"] = version });
            pingTimer = new Timer(_ => Send(new JsonObject { ["op"] = "ping" }), null, 500, 500);
        }
        catch (Exception e)
        {
            Report(new JsonObject { ["op"] = "connectFailed", ["error"] = e.Message });
            return;
        }
        try
        {
            StreamReader reader = new StreamReader(stream);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                PhotonNetwork.networkingPeer.lastAck = Environment.TickCount;
                if (JsonNode.Parse(line) is JsonObject msg)
                {
                    incoming.Enqueue(msg);
                }
            }
        }
        catch (Exception)
        {
        }
        pingTimer.Dispose();
        Report(new JsonObject { ["op"] = "dropped" });
    }

    private void Report(JsonObject msg)
    {
        if (!closed)
        {
            incoming.Enqueue(msg);
        }
    }

    public void Send(JsonObject msg)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString() + "\n");
        lock (tcp)
        {
            try
            {
                if (stream != null && !closed)
                {
                    stream.Write(bytes);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public void Close()
    {
        closed = true;
        pingTimer?.Dispose();
        tcp.Close();
    }
}
