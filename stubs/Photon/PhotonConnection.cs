// Stand-in for the Photon PUN client: the link to the game server stand-in (stubs/PhotonServer) over TCP
// loopback, one JSON object per line. A background thread connects, sends the hello, reads the server's
// lines into a queue that the main thread empties, and pings the server every 0.5 s; every line read
// moves networkingPeer.LastSendAckTime.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

internal class PhotonConnection
{
    public readonly ConcurrentQueue<JsonObject> incoming = new ConcurrentQueue<JsonObject>();
    public readonly string address;

    private readonly string version;
    private readonly object sendLock = new object();
    private TcpClient tcp = new TcpClient();
    private Stream stream;
    private Timer pingTimer;
    private volatile bool closed;

    public PhotonConnection(string address, string version)
    {
        this.address = address;
        this.version = version;
        Thread thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    private void Run()
    {
        try
        {
            int colon = address.LastIndexOf(':');
            tcp.NoDelay = true;
            tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            lock (sendLock)
            {
                stream = tcp.GetStream();
            }
        }
        catch (Exception e)
        {
            if (!closed)
            {
                incoming.Enqueue(new JsonObject { ["op"] = "connectFailed", ["error"] = e.Message });
            }
            return;
        }
        Send(new JsonObject { ["op"] = "hello", ["version"] = version });
        pingTimer = new Timer(_ => Send(new JsonObject { ["op"] = "ping" }), null, 500, 500);
        try
        {
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                PhotonNetwork.networkingPeer.lastAck = Environment.TickCount;
                JsonObject msg = JsonNode.Parse(line) as JsonObject;
                if (msg != null)
                {
                    incoming.Enqueue(msg);
                }
            }
        }
        catch (Exception)
        {
        }
        pingTimer.Dispose();
        if (!closed)
        {
            incoming.Enqueue(new JsonObject { ["op"] = "dropped" });
        }
    }

    public void Send(JsonObject msg)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString() + "\n");
        lock (sendLock)
        {
            if (stream == null || closed)
            {
                return;
            }
            try
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
            }
        }
    }

    public void Close()
    {
        closed = true;
        if (pingTimer != null)
        {
            pingTimer.Dispose();
        }
        tcp.Close();
    }
}
