// Stand-in for the Photon game server: rooms, matchmaking and relaying between the clients of a room over
// TCP, one JSON object a line; it prints one line per event.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public class GameServer
{
    private class Client
    {
        public int id, actor;
        public TcpClient tcp;
        public Room room;
        public BlockingCollection<string> outgoing = new();
    }

    private class Room
    {
        public string name, version, scene;
        public int maxPlayers, nextActor = 1;
        public bool isOpen = true;
        public List<Client> actors = new();
        public List<JsonObject> buffer = new();

        public int Master => actors.Min(c => c.actor); // the lowest remaining actor
    }

    private readonly object sync = new object();
    private readonly List<Room> rooms = new();
    private readonly List<Client> clients = new();
    private readonly TcpListener listener;
    private int nextClient = 1, nextRoom = 1;

    // The port listened on (for an address with port 0).
    public int Port { get; private set; }

    // While true it reads and answers nothing, as a suspended process would.
    public volatile bool Paused;

    // Where the event lines go; Console.Out when null.
    public TextWriter Log;

    // "host:port"; null or empty gives TANKS_SERVER or 127.0.0.1:5055.
    public GameServer(string address = null)
    {
        address = new[] { address, Environment.GetEnvironmentVariable("TANKS_SERVER"), "127.0.0.1:5055" }.First(a => !string.IsNullOrEmpty(a));
        int colon = address.LastIndexOf(':');
        listener = new TcpListener(Dns.GetHostAddresses(address.Substring(0, colon))[0], int.Parse(address.Substring(colon + 1)));
    }

    public void Start()
    {
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Print("listening on " + listener.LocalEndpoint);
        StartThread(AcceptLoop);
    }

    public void Stop()
    {
        listener.Stop();
        lock (sync)
        {
            clients.ForEach(c => c.tcp.Close());
        }
    }

    private static void StartThread(ThreadStart run) => new Thread(run) { IsBackground = true }.Start();

    private void AcceptLoop()
    {
        while (true)
        {
            Client c = new Client();
            try
            {
                c.tcp = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            c.tcp.NoDelay = true;
            lock (sync)
            {
                c.id = nextClient++;
                clients.Add(c);
                Print("client " + c.id + " connected");
            }
            StartThread(() => ReadLoop(c));
            StartThread(() => WriteLoop(c));
        }
    }

    private void ReadLoop(Client c)
    {
        try
        {
            StreamReader reader = new StreamReader(c.tcp.GetStream());
            for (string line; (line = reader.ReadLine()) != null;)
            {
                while (Paused)
                {
                    Thread.Sleep(10);
                }
                lock (sync)
                {
                    try
                    {
                        Handle(c, JsonNode.Parse(line) as JsonObject);
                    }
                    catch (JsonException)
                    {
                        // not JSON: ignored
                    }
                    catch (Exception e)
                    {
                        Print("client " + c.id + " sent a bad message: " + e.Message);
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
                stream.Write(Encoding.UTF8.GetBytes(line + "\n"));
            }
        }
        catch (Exception)
        {
            c.tcp.Close();
        }
    }

    private void Handle(Client c, JsonObject msg)
    {
        string op = (string)msg?["op"];
        switch (op)
        {
            case "ping":
                Send(c, new JsonObject { ["op"] = "pong", ["time"] = Environment.TickCount64 });
                break;
            case "hello":
                Print("client " + c.id + " joined the lobby (version " + (string)msg["version"] + ")");
                Send(c, new JsonObject { ["op"] = "lobby", ["time"] = Environment.TickCount64 });
                break;
            case "joinRandom" when c.room == null:
                // A room made with a max of 0 is never found by a random join here, since the
                // player count can't be below 0, while Photon takes a MaxPlayers of 0 as no limit.
                Room found = rooms.Find(r => r.isOpen && r.actors.Count < r.maxPlayers && r.version == (string)msg["version"]);
                if (found != null)
                {
                    Join(c, found);
                    break;
                }
                Print("client " + c.id + " random join failed");
                Send(c, new JsonObject { ["op"] = "joinFailed" });
                break;
            case "create" when c.room == null:
                string name = (string)msg["name"];
                if (string.IsNullOrEmpty(name))
                {
                    name = "room" + nextRoom++;
                }
                // A name that is already in use makes a second room with that name here, while
                // Photon refuses to create a room whose name is taken.
                Room room = new Room { name = name, maxPlayers = (int)msg["max"], version = (string)msg["version"] };
                rooms.Add(room);
                Print("room " + name + " created (max " + room.maxPlayers + ", version " + room.version + ")");
                Join(c, room);
                break;
            case "leave":
                LeaveRoom(c, true);
                break;
            case "open" when c.room != null:
                c.room.isOpen = (bool)msg["open"];
                Print("room " + c.room.name + (c.room.isOpen ? " opened" : " closed"));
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
        if (room == null || (op == "scene" && c.actor != room.Master))
        {
            return;
        }
        msg["sender"] = c.actor;
        string who = "room " + room.name + " actor " + c.actor + ": ";
        switch (op)
        {
            case "inst":
                room.buffer.Add((JsonObject)msg.DeepClone());
                Print(who + "instantiate " + (string)msg["prefab"] + " view " + (int)msg["id"]);
                break;
            case "destroyPlayer":
                int actor = (int)msg["actor"];
                room.buffer.RemoveAll(m => (int)m["sender"] == actor);
                Print(who + "destroy objects of actor " + actor);
                break;
            case "destroyAll":
                room.buffer.Clear();
                Print(who + "destroy all");
                break;
            case "scene":
                room.scene = (string)msg["name"];
                Print(who + "load scene " + room.scene);
                break;
            case "rpc":
                Print(who + "rpc " + (string)msg["method"] + " view " + (int)msg["view"]);
                break;
        }
        SendAll(room, c, msg);
    }

    private void Join(Client c, Room room)
    {
        c.room = room;
        c.actor = room.nextActor++;
        room.actors.Add(c);
        Print("client " + c.id + " joined room " + room.name + " as actor " + c.actor + " (" + room.actors.Count + "/" + room.maxPlayers + ")");
        Send(c, new JsonObject
        {
            ["op"] = "joined", ["room"] = room.name, ["max"] = room.maxPlayers, ["open"] = room.isOpen, ["actor"] = c.actor,
            ["master"] = room.Master, ["players"] = new JsonArray(room.actors.Select(a => (JsonNode)a.actor).ToArray()), ["scene"] = room.scene
        });
        room.buffer.ForEach(buffered => Send(c, buffered));
        SendAll(room, c, new JsonObject { ["op"] = "playerJoined", ["actor"] = c.actor, ["master"] = room.Master });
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
        if (room.actors.Count > 0)
        {
            SendAll(room, null, new JsonObject { ["op"] = "playerLeft", ["actor"] = c.actor, ["master"] = room.Master });
        }
        else
        {
            rooms.Remove(room);
            Print("room " + room.name + " removed");
        }
    }

    private void SendAll(Room room, Client except, JsonObject msg)
    {
        foreach (Client other in room.actors)
        {
            if (other != except)
            {
                Send(other, msg);
            }
        }
    }

    private void Send(Client c, JsonObject msg)
    {
        try
        {
            c.outgoing.Add(msg.ToJsonString());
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
