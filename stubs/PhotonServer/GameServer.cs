// Stand-in for the Photon game server: a small TCP server on loopback (address from TANKS_SERVER, default
// 127.0.0.1:5055) speaking one JSON object per line. It holds rooms (name, max players, open, app version,
// actors numbered 1, 2, 3.., master = lowest remaining actor), matches random joins, relays the clients'
// instantiate / RPC / serialize / destroy / scene messages to the others in their room (buffering the
// instantiates and the master's scene for clients that join later), tells the room when a client joins
// or drops, and answers pings. It prints one line per event.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class GameServer
{
    private class Client
    {
        public int id;
        public TcpClient tcp;
        public BlockingCollection<string> outgoing = new BlockingCollection<string>();
        public Room room;
        public int actor;
    }

    private class Room
    {
        public string name;
        public int maxPlayers;
        public bool isOpen = true;
        public string version;
        public int nextActor = 1;
        public List<Client> actors = new List<Client>();
        public List<JsonObject> buffer = new List<JsonObject>();
        public string scene;

        public int Master
        {
            get
            {
                int master = 0;
                foreach (Client c in actors)
                {
                    if (master == 0 || c.actor < master)
                    {
                        master = c.actor;
                    }
                }
                return master;
            }
        }
    }

    private readonly object sync = new object();
    private readonly List<Room> rooms = new List<Room>();
    private readonly List<Client> clients = new List<Client>();
    private TcpListener listener;
    private int nextClient = 1;
    private int nextRoom = 1;

    /// <summary>The port listened on (useful when the address asked for port 0).</summary>
    public int Port { get; private set; }

    /// <summary>While true the server reads and answers nothing, as a suspended process would.</summary>
    public volatile bool Paused;

    /// <summary>Where the event lines go; Console.Out when null.</summary>
    public TextWriter Log;

    /// <summary>"host:port"; null or empty gives TANKS_SERVER or 127.0.0.1:5055.</summary>
    public GameServer(string address = null)
    {
        if (string.IsNullOrEmpty(address))
        {
            address = Environment.GetEnvironmentVariable("TANKS_SERVER");
        }
        if (string.IsNullOrEmpty(address))
        {
            address = "127.0.0.1:5055";
        }
        int colon = address.LastIndexOf(':');
        string host = address.Substring(0, colon);
        IPAddress ip;
        if (!IPAddress.TryParse(host, out ip))
        {
            ip = Dns.GetHostAddresses(host)[0];
        }
        listener = new TcpListener(ip, int.Parse(address.Substring(colon + 1)));
    }

    public void Start()
    {
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Print("listening on " + listener.LocalEndpoint);
        Thread thread = new Thread(AcceptLoop);
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        listener.Stop();
        lock (sync)
        {
            foreach (Client c in clients.ToArray())
            {
                c.tcp.Close();
            }
        }
    }

    private void AcceptLoop()
    {
        while (true)
        {
            TcpClient tcp;
            try
            {
                tcp = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            tcp.NoDelay = true;
            Client c = new Client();
            c.tcp = tcp;
            lock (sync)
            {
                c.id = nextClient++;
                clients.Add(c);
                Print("client " + c.id + " connected");
            }
            Thread reader = new Thread(() => ReadLoop(c));
            reader.IsBackground = true;
            reader.Start();
            Thread writer = new Thread(() => WriteLoop(c));
            writer.IsBackground = true;
            writer.Start();
        }
    }

    private void ReadLoop(Client c)
    {
        try
        {
            StreamReader reader = new StreamReader(c.tcp.GetStream(), new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                while (Paused)
                {
                    Thread.Sleep(10);
                }
                JsonObject msg = null;
                try
                {
                    msg = JsonNode.Parse(line) as JsonObject;
                }
                catch (Exception)
                {
                }
                if (msg != null)
                {
                    lock (sync)
                    {
                        try
                        {
                            Handle(c, msg);
                        }
                        catch (Exception e)
                        {
                            Print("client " + c.id + " sent a bad message: " + e.Message);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        lock (sync)
        {
            LeaveRoom(c, false);
            clients.Remove(c);
            Print("client " + c.id + " disconnected");
        }
        c.outgoing.CompleteAdding();
        c.tcp.Close();
    }

    private void WriteLoop(Client c)
    {
        try
        {
            Stream stream = c.tcp.GetStream();
            foreach (string line in c.outgoing.GetConsumingEnumerable())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        catch (Exception)
        {
            c.tcp.Close();
        }
    }

    private void Handle(Client c, JsonObject msg)
    {
        string op = (string)msg["op"];
        switch (op)
        {
            case "ping":
                Send(c, new JsonObject { ["op"] = "pong", ["time"] = Environment.TickCount64 });
                break;
            case "hello":
                Print("client " + c.id + " joined the lobby (version " + (string)msg["version"] + ")");
                Send(c, new JsonObject { ["op"] = "lobby", ["time"] = Environment.TickCount64 });
                break;
            case "joinRandom":
                if (c.room == null)
                {
                    string version = (string)msg["version"];
                    Room found = rooms.Find(r => r.isOpen && r.actors.Count < r.maxPlayers && r.version == version);
                    if (found == null)
                    {
                        Print("client " + c.id + " random join failed");
                        Send(c, new JsonObject { ["op"] = "joinFailed" });
                    }
                    else
                    {
                        Join(c, found);
                    }
                }
                break;
            case "create":
                if (c.room == null)
                {
                    string name = (string)msg["name"];
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "room" + nextRoom++;
                    }
                    if (rooms.Exists(r => r.name == name))
                    {
                        Print("client " + c.id + " create failed: " + name + " exists");
                        Send(c, new JsonObject { ["op"] = "createFailed" });
                        break;
                    }
                    Room room = new Room();
                    room.name = name;
                    room.maxPlayers = (int)msg["max"];
                    room.version = (string)msg["version"];
                    rooms.Add(room);
                    Print("room " + name + " created (max " + room.maxPlayers + ", version " + room.version + ")");
                    Join(c, room);
                }
                break;
            case "leave":
                LeaveRoom(c, true);
                break;
            case "open":
                if (c.room != null)
                {
                    c.room.isOpen = (bool)msg["open"];
                    Print("room " + c.room.name + (c.room.isOpen ? " opened" : " closed"));
                }
                break;
            case "inst":
            case "rpc":
            case "ser":
            case "destroyPlayer":
            case "destroyAll":
            case "scene":
                Relay(c, op, msg);
                break;
        }
    }

    private void Relay(Client c, string op, JsonObject msg)
    {
        Room room = c.room;
        if (room == null)
        {
            return;
        }
        msg["sender"] = c.actor;
        string who = "room " + room.name + " actor " + c.actor + ": ";
        if (op == "inst")
        {
            room.buffer.Add((JsonObject)msg.DeepClone());
            Print(who + "instantiate " + (string)msg["prefab"] + " view " + (int)msg["id"]);
        }
        else if (op == "destroyPlayer")
        {
            int actor = (int)msg["actor"];
            room.buffer.RemoveAll(m => (int)m["sender"] == actor);
            Print(who + "destroy objects of actor " + actor);
        }
        else if (op == "destroyAll")
        {
            room.buffer.Clear();
            Print(who + "destroy all");
        }
        else if (op == "scene")
        {
            if (c.actor != room.Master)
            {
                return;
            }
            room.scene = (string)msg["name"];
            Print(who + "load scene " + room.scene);
        }
        else if (op == "rpc")
        {
            Print(who + "rpc " + (string)msg["method"] + " view " + (int)msg["view"]);
        }
        string line = msg.ToJsonString();
        foreach (Client other in room.actors)
        {
            if (other != c)
            {
                Send(other, line);
            }
        }
    }

    private void Join(Client c, Room room)
    {
        c.room = room;
        c.actor = room.nextActor++;
        room.actors.Add(c);
        JsonArray players = new JsonArray();
        foreach (Client a in room.actors)
        {
            players.Add(a.actor);
        }
        Print("client " + c.id + " joined room " + room.name + " as actor " + c.actor + " (" + room.actors.Count + "/" + room.maxPlayers + ")");
        Send(c, new JsonObject
        {
            ["op"] = "joined", ["room"] = room.name, ["max"] = room.maxPlayers, ["open"] = room.isOpen,
            ["actor"] = c.actor, ["master"] = room.Master, ["players"] = players, ["scene"] = room.scene
        });
        foreach (JsonObject buffered in room.buffer)
        {
            Send(c, buffered.ToJsonString());
        }
        foreach (Client other in room.actors)
        {
            if (other != c)
            {
                Send(other, new JsonObject { ["op"] = "playerJoined", ["actor"] = c.actor, ["master"] = room.Master });
            }
        }
    }

    private void LeaveRoom(Client c, bool reply)
    {
        Room room = c.room;
        if (room == null)
        {
            return;
        }
        room.actors.Remove(c);
        room.buffer.RemoveAll(m => (int)m["sender"] == c.actor);
        c.room = null;
        Print("client " + c.id + " left room " + room.name + " (actor " + c.actor + ")");
        if (reply)
        {
            Send(c, new JsonObject { ["op"] = "left" });
        }
        foreach (Client other in room.actors)
        {
            Send(other, new JsonObject { ["op"] = "playerLeft", ["actor"] = c.actor, ["master"] = room.Master });
        }
        if (room.actors.Count == 0)
        {
            rooms.Remove(room);
            Print("room " + room.name + " removed");
        }
    }

    private void Send(Client c, JsonObject msg)
    {
        Send(c, msg.ToJsonString());
    }

    private void Send(Client c, string line)
    {
        try
        {
            c.outgoing.Add(line);
        }
        catch (InvalidOperationException)
        {
        }
    }

    private void Print(string line)
    {
        lock (this)
        {
            (Log ?? Console.Out).WriteLine("[server] " + line);
        }
    }
}
