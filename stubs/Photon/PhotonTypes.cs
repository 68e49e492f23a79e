// Stand-in for the Photon PUN client: the small types the scripts use (ClientState, PhotonPlayer, Room,
// RoomOptions, TypedLobby, PhotonStream, PhotonMessageInfo, NetworkingPeer).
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
    public string NickName { get; set; }

    internal PhotonPlayer(int id)
    {
        ID = id;
        NickName = "";
    }

    public override string ToString()
    {
        return "#" + ID + " '" + NickName + "'";
    }
}

public class Room
{
    internal string name;
    internal List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
    internal string scene;
    private bool isOpen;

    public int MaxPlayers { get; internal set; }

    /// <summary>A closed room is not matched by random joins; setting it tells the server.</summary>
    public bool IsOpen
    {
        get { return isOpen; }
        set
        {
            isOpen = value;
            PhotonNetwork.Send(new JsonObject { ["op"] = "open", ["open"] = value });
        }
    }

    internal Room(string name, int maxPlayers, bool isOpen)
    {
        this.name = name;
        MaxPlayers = maxPlayers;
        this.isOpen = isOpen;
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

/// <summary>Values written by the owner of a view and read back, in the same order, on the other clients.</summary>
public class PhotonStream
{
    private readonly bool writing;
    internal readonly List<object> data;
    private int next;

    internal PhotonStream(bool writing, List<object> data)
    {
        this.writing = writing;
        this.data = data ?? new List<object>();
    }

    public bool isWriting { get { return writing; } }
    public bool isReading { get { return !writing; } }

    public void SendNext(object obj)
    {
        if (writing)
        {
            data.Add(obj);
        }
    }

    public object ReceiveNext()
    {
        if (writing || next >= data.Count)
        {
            Debug.LogError("PhotonStream.ReceiveNext: no more values");
            return null;
        }
        return data[next++];
    }
}

public struct PhotonMessageInfo
{
    /// <summary>The sender's PhotonNetwork.time when it sent the message.</summary>
    public double timestamp { get; private set; }
    public PhotonPlayer sender { get; private set; }

    internal PhotonMessageInfo(double timestamp, PhotonPlayer sender)
    {
        this.timestamp = timestamp;
        this.sender = sender;
    }
}

public class NetworkingPeer
{
    internal volatile int lastAck;

    internal NetworkingPeer()
    {
    }

    /// <summary>Environment.TickCount when the server last answered (it is pinged every 0.5 s).</summary>
    public int LastSendAckTime { get { return lastAck; } }
}
