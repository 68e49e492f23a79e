// Stand-in for the Photon PUN client: the small types the scripts use.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;

public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; set; } = "";

    internal PhotonPlayer(int id)
    {
        ID = id;
    }
}

public class Room
{
    internal readonly List<PhotonPlayer> players = new();
    internal string name, scene;
    internal int masterId;
    internal bool isOpen;

    internal Room()
    {
    }

    public int MaxPlayers { get; internal set; }

    // A closed room is not matched by random joins; setting it tells the server.
    public bool IsOpen
    {
        get { return isOpen; }
        set
        {
            isOpen = value;
            PhotonNetwork.Send(new JsonObject { ["op"] = "open", ["open"] = value });
        }
    }

    public override string ToString()
    {
        return "Room: '" + name + "' " + (isOpen ? "open" : "closed") + " " + players.Count + "/" + MaxPlayers + " players.";
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

// What the owner of a view writes, read in the same order on the others.
public class PhotonStream
{
    internal readonly List<object> data;
    private int next;

    internal PhotonStream(bool writing, List<object> data)
    {
        isWriting = writing;
        this.data = data ?? new List<object>();
    }

    public bool isWriting { get; }
    public bool isReading => !isWriting;

    public void SendNext(object obj)
    {
        if (isWriting)
        {
            data.Add(obj);
        }
    }

    public object ReceiveNext()
    {
        if (isWriting || next >= data.Count)
        {
            Debug.LogError("PhotonStream.ReceiveNext: no more values");
            return null;
        }
        return data[next++];
    }
}

// timestamp: the sender's PhotonNetwork.time when it sent the message.
public readonly record struct PhotonMessageInfo(double timestamp);

public class NetworkingPeer
{
    internal volatile int lastAck;

    // Environment.TickCount when the server last answered (it is pinged every 0.5 s).
    public int LastSendAckTime => lastAck;
}
