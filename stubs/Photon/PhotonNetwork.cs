// Stand-in for the Photon PUN client: PhotonNetwork, the calls the scripts make, working through the game
// server stand-in at TANKS_SERVER (default 127.0.0.1:5055). Connecting joins the lobby at once; rooms,
// network Instantiate, RPCs, the serialize stream and the master's scene sync go through the server.
// Messages are handled on the main thread by PhotonHandler; callbacks go out with Engine.Broadcast.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    private class NetObject
    {
        public GameObject root;
        public int owner;
        public PhotonView[] views;
    }

    public static bool automaticallySyncScene;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1);
    public static Room room { get; private set; }
    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;

    internal static bool loadingLevel;

    private static PhotonConnection connection;
    private static PhotonHandler handler;
    private static bool handlerMade;
    private static string appVersion;
    private static long timeOffset;
    private static float serializeTimer;
    private static long lobbyAt;            // > 0: on the way back to the lobby after leaving a room
    private static int lastViewId;
    private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    private static readonly List<NetObject> netObjects = new List<NetObject>();

    public static bool connected
    {
        get
        {
            return connection != null && (lobbyAt > 0 || (connectionStateDetailed != ClientState.PeerCreated
                && connectionStateDetailed != ClientState.ConnectingToMasterserver));
        }
    }

    public static bool isMasterClient { get { return room != null && room.masterId == player.ID; } }

    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); } }

    /// <summary>Server time in seconds (the server's millisecond clock, shared by every client).</summary>
    public static double time { get { return (Environment.TickCount64 + timeOffset) / 1000.0; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        EnsureHandler();
        if (connectionStateDetailed != ClientState.PeerCreated)
        {
            Debug.LogWarning("PhotonNetwork.ConnectUsingSettings: already connected (" + connectionStateDetailed + ")");
            return false;
        }
        appVersion = gameVersion;
        return Connect();
    }

    public static bool Reconnect()
    {
        EnsureHandler();
        if (connectionStateDetailed != ClientState.PeerCreated || appVersion == null)
        {
            return false;
        }
        return Connect();
    }

    private static bool Connect()
    {
        string address = Environment.GetEnvironmentVariable("TANKS_SERVER");
        if (string.IsNullOrEmpty(address))
        {
            address = "127.0.0.1:5055";
        }
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        connection = new PhotonConnection(address, appVersion);
        return true;
    }

    public static void Disconnect()
    {
        if (connection == null)
        {
            return;
        }
        connection.Close();
        connection = null;
        lobbyAt = 0;
        LeftRoomCleanup();
        connectionStateDetailed = ClientState.PeerCreated;
    }

    public static bool JoinRandomRoom()
    {
        if (!CanJoin("JoinRandomRoom"))
        {
            return false;
        }
        Send(new JsonObject { ["op"] = "joinRandom", ["version"] = appVersion });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanJoin("CreateRoom"))
        {
            return false;
        }
        int max = roomOptions != null && roomOptions.MaxPlayers > 0 ? roomOptions.MaxPlayers : 255;
        Send(new JsonObject { ["op"] = "create", ["name"] = roomName, ["max"] = max, ["version"] = appVersion });
        return true;
    }

    private static bool CanJoin(string what)
    {
        if (connectionStateDetailed != ClientState.JoinedLobby && connectionStateDetailed != ClientState.ConnectedToMaster)
        {
            Debug.LogError("PhotonNetwork." + what + ": not possible in state " + connectionStateDetailed);
            return false;
        }
        connectionStateDetailed = ClientState.Joining;
        return true;
    }

    /// <summary>Leaves the room; the client goes back to the lobby (OnJoinedLobby).</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (room == null || connectionStateDetailed != ClientState.Joined)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom: not in a room");
            return false;
        }
        connectionStateDetailed = ClientState.Leaving;
        Send(new JsonObject { ["op"] = "leave" });
        return true;
    }

    public static bool LeaveLobby()
    {
        if (connectionStateDetailed != ClientState.JoinedLobby)
        {
            return false;
        }
        connectionStateDetailed = ClientState.ConnectedToMaster;
        return true;
    }

    /// <summary>Loads the level; on the master with automaticallySyncScene the others in the room load it too.</summary>
    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && isMasterClient)
        {
            room.scene = levelName;
            Send(new JsonObject { ["op"] = "scene", ["name"] = levelName });
        }
        loadingLevel = true;
        SceneManager.LoadScene(levelName);
    }

    /// <summary>Makes the prefab Resources.Load(prefabName) here, owned by the local player, and on the others in the room.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (room == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room");
            return null;
        }
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab '" + prefabName + "' in Resources");
            return null;
        }
        GameObject go = Spawn(prefab, position, rotation, player.ID, -1);
        NetObject made = netObjects[netObjects.Count - 1];
        Send(new JsonObject
        {
            ["op"] = "inst", ["prefab"] = prefabName, ["id"] = made.views.Length > 0 ? made.views[0].viewID : 0,
            ["pos"] = Encode(position), ["rot"] = Encode(rotation), ["time"] = time
        });
        return go;
    }

    private static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, int owner, int firstId)
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        PhotonView[] list = go.GetComponentsInChildren<PhotonView>();
        if (list.Length == 0)
        {
            Debug.LogError("PhotonNetwork.Instantiate: prefab '" + prefab.name + "' has no PhotonView");
        }
        if (firstId < 0)
        {
            if (lastViewId + list.Length >= 1000)
            {
                lastViewId = 0;
            }
            firstId = owner * 1000 + lastViewId + 1;
            lastViewId += list.Length;
        }
        for (int i = 0; i < list.Length; i++)
        {
            list[i].viewID = firstId + i;
            list[i].ownerId = owner;
            views[firstId + i] = list[i];
        }
        netObjects.Add(new NetObject { root = go, owner = owner, views = list });
        return go;
    }

    /// <summary>Destroys the objects that player instantiated, here and on the others.</summary>
    public static void DestroyPlayerObjects(int playerId)
    {
        DestroyLocal(playerId);
        Send(new JsonObject { ["op"] = "destroyPlayer", ["actor"] = playerId });
    }

    /// <summary>Destroys every instantiated object, here and on the others.</summary>
    public static void DestroyAll()
    {
        DestroyLocal(0);
        Send(new JsonObject { ["op"] = "destroyAll" });
    }

    // owner 0: all.
    private static void DestroyLocal(int owner)
    {
        foreach (NetObject n in netObjects.ToArray())
        {
            if (owner != 0 && n.owner != owner)
            {
                continue;
            }
            if (n.root != null)
            {
                UnityEngine.Object.Destroy(n.root);
            }
            foreach (PhotonView v in n.views)
            {
                views.Remove(v.viewID);
            }
            netObjects.Remove(n);
        }
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        return room == null ? null : room.players.Find(p => p.ID == id);
    }

    internal static void Send(JsonObject msg)
    {
        if (connection != null)
        {
            connection.Send(msg);
        }
    }

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] args)
    {
        if (view.viewID == 0)
        {
            Debug.LogError("RPC " + methodName + ": the PhotonView of " + view.gameObject.name + " has no viewID");
            return;
        }
        if (room == null)
        {
            Debug.LogWarning("RPC " + methodName + ": RPCs can only be sent in a room");
            return;
        }
        JsonArray encoded = new JsonArray();
        foreach (object arg in args)
        {
            encoded.Add(Encode(arg));
        }
        Send(new JsonObject { ["op"] = "rpc", ["view"] = view.viewID, ["method"] = methodName, ["args"] = encoded, ["time"] = time });
        if (target == PhotonTargets.All)
        {
            ExecuteRpc(view, methodName, args);
        }
    }

    private static void ExecuteRpc(PhotonView view, string methodName, object[] args)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in Behaviours(view))
        {
            MethodInfo method = FindMethod(mb, methodName, args.Length);
            if (method == null || method.GetCustomAttribute<PunRPC>() == null)
            {
                continue;
            }
            found = true;
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = args[i];
                Type type = parameters[i].ParameterType;
                if (values[i] != null && !type.IsInstanceOfType(values[i]) && values[i] is IConvertible)
                {
                    values[i] = Convert.ChangeType(values[i], type);
                }
            }
            Invoke(method, mb, values);
        }
        if (!found)
        {
            Debug.LogError("RPC " + methodName + ": no [PunRPC] method with " + args.Length + " parameters on " + view.gameObject.name);
        }
    }

    // Runs OnPhotonSerializeView on the behaviours of the view's object; false if none declares it.
    private static bool CallSerialize(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in Behaviours(view))
        {
            MethodInfo method = FindMethod(mb, "OnPhotonSerializeView", 2);
            if (method != null)
            {
                found = true;
                Invoke(method, mb, new object[] { stream, info });
            }
        }
        return found;
    }

    private static List<UnityEngine.MonoBehaviour> Behaviours(PhotonView view)
    {
        List<UnityEngine.MonoBehaviour> list = new List<UnityEngine.MonoBehaviour>();
        foreach (UnityEngine.MonoBehaviour mb in view.GetComponentsInChildren<UnityEngine.MonoBehaviour>())
        {
            if (mb.gameObject == view.gameObject)
            {
                list.Add(mb);
            }
        }
        return list;
    }

    // Most-derived declaration first, public or private, as engine messages are found.
    private static MethodInfo FindMethod(object target, string name, int parameterCount)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name == name && m.GetParameters().Length == parameterCount)
                {
                    return m;
                }
            }
        }
        return null;
    }

    private static void Invoke(MethodInfo method, object target, object[] values)
    {
        try
        {
            method.Invoke(target, values);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(method.Name + ": " + e.InnerException);
        }
    }

    private static PhotonView FindView(int id)
    {
        PhotonView view;
        if (views.TryGetValue(id, out view) && view != null)
        {
            return view;
        }
        if (id > 0 && id < 1000)
        {
            foreach (PhotonView v in UnityEngine.Object.FindObjectsOfType<PhotonView>())
            {
                if (v.viewID == id)
                {
                    views[id] = v;
                    return v;
                }
            }
        }
        return null;
    }

    private static void EnsureHandler()
    {
        if (handler != null)
        {
            return;
        }
        if (handlerMade)
        {
            // The engine was restarted: the old session is gone with its objects.
            Disconnect();
            LeftRoomCleanup();
            connectionStateDetailed = ClientState.PeerCreated;
        }
        GameObject go = new GameObject("PhotonMono");
        UnityEngine.Object.DontDestroyOnLoad(go);
        handler = go.AddComponent<PhotonHandler>();
        handlerMade = true;
        loadingLevel = false;
    }

    private static void LeftRoomCleanup()
    {
        DestroyLocal(0);
        views.Clear();
        room = null;
        player.ID = -1;
    }

    private static void SyncScene(string name)
    {
        if (automaticallySyncScene && !isMasterClient && !string.IsNullOrEmpty(name) && SceneManager.GetActiveScene().name != name)
        {
            loadingLevel = true;
            SceneManager.LoadScene(name);
        }
    }

    /// <summary>Main thread, once a frame: handles what the server sent, then the serialize stream.</summary>
    internal static void Pump()
    {
        if (lobbyAt > 0 && Environment.TickCount64 >= lobbyAt)
        {
            lobbyAt = 0;
            connectionStateDetailed = ClientState.JoinedLobby;
            Engine.Broadcast("OnJoinedLobby");
        }
        PhotonConnection c = connection;
        JsonObject msg;
        while (c != null && c == connection && !loadingLevel && c.incoming.TryDequeue(out msg))
        {
            try
            {
                Handle(msg);
            }
            catch (Exception e)
            {
                Debug.LogError("Photon: " + e);
            }
        }
        if (connection == null || room == null || connectionStateDetailed != ClientState.Joined)
        {
            return;
        }
        serializeTimer += Time.unscaledDeltaTime;
        float interval = 1f / Math.Max(1, sendRateOnSerialize);
        if (serializeTimer < interval)
        {
            return;
        }
        serializeTimer = Math.Min(serializeTimer - interval, interval);
        if (room.players.Count < 2)
        {
            return;
        }
        foreach (NetObject n in netObjects.ToArray())
        {
            foreach (PhotonView v in n.views)
            {
                if (v == null || !v.isMine)
                {
                    continue;
                }
                PhotonStream stream = new PhotonStream(true, null);
                if (CallSerialize(v, stream, new PhotonMessageInfo(time, player)) && stream.data.Count > 0)
                {
                    JsonArray data = new JsonArray();
                    foreach (object value in stream.data)
                    {
                        data.Add(Encode(value));
                    }
                    Send(new JsonObject { ["op"] = "ser", ["view"] = v.viewID, ["data"] = data, ["time"] = time });
                }
            }
        }
    }

    private static void Handle(JsonObject msg)
    {
        string op = (string)msg["op"];
        int sender = msg["sender"] != null ? (int)msg["sender"] : 0;
        switch (op)
        {
            case "lobby":
                timeOffset = (long)msg["time"] - Environment.TickCount64;
                connectionStateDetailed = ClientState.JoinedLobby;
                Engine.Broadcast("OnJoinedLobby");
                break;
            case "connectFailed":
                Debug.LogWarning("Photon: cannot connect to " + connection.address + ": " + (string)msg["error"]);
                connection = null;
                connectionStateDetailed = ClientState.PeerCreated;
                break;
            case "dropped":
                Debug.LogWarning("Photon: connection to the server lost");
                Disconnect();
                break;
            case "joinFailed":
                connectionStateDetailed = ClientState.JoinedLobby;
                Engine.Broadcast("OnPhotonRandomJoinFailed");
                break;
            case "createFailed":
                connectionStateDetailed = ClientState.JoinedLobby;
                Debug.LogWarning("Photon: CreateRoom failed, the name is taken");
                break;
            case "joined":
                room = new Room((string)msg["room"], (int)msg["max"], (bool)msg["open"]);
                player.ID = (int)msg["actor"];
                foreach (JsonNode id in (JsonArray)msg["players"])
                {
                    room.players.Add((int)id == player.ID ? player : new PhotonPlayer((int)id));
                }
                room.masterId = (int)msg["master"];
                room.scene = (string)msg["scene"];
                lastViewId = 0;
                connectionStateDetailed = ClientState.Joined;
                SyncScene(room.scene);
                Engine.Broadcast("OnJoinedRoom");
                break;
            case "left":
                // PUN goes back to the master server and its lobby, which takes a moment; meanwhile the
                // room left behind hears of it first (so a random join does not land in it again at once).
                LeftRoomCleanup();
                connectionStateDetailed = ClientState.ConnectingToMasterserver;
                lobbyAt = Environment.TickCount64 + 500;
                break;
            case "playerJoined":
                if (room != null)
                {
                    PhotonPlayer joined = new PhotonPlayer((int)msg["actor"]);
                    room.players.Add(joined);
                    room.masterId = (int)msg["master"];
                    Engine.Broadcast("OnPhotonPlayerConnected", joined);
                }
                break;
            case "playerLeft":
                if (room != null)
                {
                    int actor = (int)msg["actor"];
                    PhotonPlayer gone = FindPlayer(actor) ?? new PhotonPlayer(actor);
                    room.players.Remove(gone);
                    room.masterId = (int)msg["master"];
                    DestroyLocal(actor);
                    Engine.Broadcast("OnPhotonPlayerDisconnected", gone);
                }
                break;
            case "inst":
                HandleInstantiate(msg, sender);
                break;
            case "destroyPlayer":
                DestroyLocal((int)msg["actor"]);
                break;
            case "destroyAll":
                DestroyLocal(0);
                break;
            case "scene":
                if (room != null)
                {
                    room.scene = (string)msg["name"];
                    SyncScene(room.scene);
                }
                break;
            case "rpc":
            {
                PhotonView view = FindView((int)msg["view"]);
                if (view == null)
                {
                    Debug.LogWarning("Photon: RPC " + (string)msg["method"] + " for view " + (int)msg["view"] + ", which does not exist here");
                    break;
                }
                JsonArray args = (JsonArray)msg["args"];
                object[] values = new object[args.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = Decode(args[i]);
                }
                ExecuteRpc(view, (string)msg["method"], values);
                break;
            }
            case "ser":
            {
                PhotonView view = FindView((int)msg["view"]);
                if (view == null)
                {
                    break;
                }
                List<object> values = new List<object>();
                foreach (JsonNode node in (JsonArray)msg["data"])
                {
                    values.Add(Decode(node));
                }
                PhotonPlayer from = FindPlayer(sender) ?? new PhotonPlayer(sender);
                CallSerialize(view, new PhotonStream(false, values), new PhotonMessageInfo((double)msg["time"], from));
                break;
            }
        }
    }

    private static void HandleInstantiate(JsonObject msg, int sender)
    {
        int id = (int)msg["id"];
        if (FindView(id) != null)
        {
            return;
        }
        string prefabName = (string)msg["prefab"];
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Photon: no prefab '" + prefabName + "' in Resources");
            return;
        }
        Spawn(prefab, (Vector3)Decode(msg["pos"]), (Quaternion)Decode(msg["rot"]), sender, id);
    }

    // Values on the wire: ["i", 1], ["f", 0.5], ["d", 0.5], ["b", true], ["s", "text"], ["v2", x, y],
    // ["v3", x, y, z], ["q", x, y, z, w], ["n"].
    private static JsonArray Encode(object value)
    {
        if (value == null) return new JsonArray("n");
        if (value is int) return new JsonArray("i", (int)value);
        if (value is float) return new JsonArray("f", (float)value);
        if (value is double) return new JsonArray("d", (double)value);
        if (value is bool) return new JsonArray("b", (bool)value);
        if (value is string) return new JsonArray("s", (string)value);
        if (value is Vector2)
        {
            Vector2 v = (Vector2)value;
            return new JsonArray("v2", v.x, v.y);
        }
        if (value is Vector3)
        {
            Vector3 v = (Vector3)value;
            return new JsonArray("v3", v.x, v.y, v.z);
        }
        if (value is Quaternion)
        {
            Quaternion q = (Quaternion)value;
            return new JsonArray("q", q.x, q.y, q.z, q.w);
        }
        throw new ArgumentException("Photon stand-in cannot send a " + value.GetType().Name);
    }

    private static object Decode(JsonNode node)
    {
        JsonArray a = (JsonArray)node;
        switch ((string)a[0])
        {
            case "i": return (int)a[1];
            case "f": return (float)a[1];
            case "d": return (double)a[1];
            case "b": return (bool)a[1];
            case "s": return (string)a[1];
            case "v2": return new Vector2((float)a[1], (float)a[2]);
            case "v3": return new Vector3((float)a[1], (float)a[2], (float)a[3]);
            case "q": return new Quaternion((float)a[1], (float)a[2], (float)a[3], (float)a[4]);
        }
        return null;
    }
}
