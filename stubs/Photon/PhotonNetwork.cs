// Stand-in for the Photon PUN client: PhotonNetwork, working through the game server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    public static bool automaticallySyncScene;
    /// <summary>
    /// Never read here; in PUN it sets how many times a second queued messages are sent.
    /// </summary>
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1);
    public static Room room { get; private set; }
    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;

    internal static bool loadingLevel;

    private static PhotonConnection connection;
    private static PhotonHandler handler;
    private static string appVersion;
    private static long timeOffset;
    private static float serializeTimer;
    private static long lobbyAt; // > 0: on the way back to the lobby after leaving a room
    private static int lastViewId;
    private static readonly Dictionary<int, PhotonView> views = new();
    private static readonly List<(GameObject root, int owner, PhotonView[] views)> netObjects = new();

    public static bool connected => connection != null && (lobbyAt > 0 || connectionStateDetailed > ClientState.ConnectingToMasterserver);
    public static bool isMasterClient => room != null && room.masterId == player.ID;
    public static PhotonPlayer[] playerList => room == null ? new PhotonPlayer[0] : room.players.ToArray();

    // Server time in seconds (the server's millisecond clock, shared by every client).
    public static double time => (Environment.TickCount64 + timeOffset) / 1000.0;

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
        return connectionStateDetailed == ClientState.PeerCreated && appVersion != null && Connect();
    }

    private static bool Connect()
    {
        // The server is TANKS_SERVER (host:port) or the local machine; PUN takes the server and
        // AppId from PhotonServerSettings instead.
        string address = Environment.GetEnvironmentVariable("TANKS_SERVER");
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        connection = new PhotonConnection(string.IsNullOrEmpty(address) ? "127.0.0.1:5055" : address, appVersion);
        return true;
    }

    public static void Disconnect()
    {
        // Takes effect at once and broadcasts no OnDisconnectedFromPhoton, which PUN calls once
        // the disconnect completes.
        connection?.Close();
        connection = null;
        lobbyAt = 0;
        LeftRoomCleanup();
        connectionStateDetailed = ClientState.PeerCreated;
    }

    public static bool JoinRandomRoom() => Join("JoinRandomRoom", new JsonObject { ["op"] = "joinRandom", ["version"] = appVersion });

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // Only MaxPlayers is read from the options and typedLobby is ignored; a missing or zero
        // MaxPlayers is sent as 255, where PUN reads 0 as no limit.
        int max = roomOptions != null && roomOptions.MaxPlayers > 0 ? roomOptions.MaxPlayers : 255;
        return Join("CreateRoom", new JsonObject { ["op"] = "create", ["name"] = roomName, ["max"] = max, ["version"] = appVersion });
    }

    private static bool Join(string what, JsonObject request)
    {
        if (connectionStateDetailed != ClientState.JoinedLobby && connectionStateDetailed != ClientState.ConnectedToMaster)
        {
            Debug.LogError("PhotonNetwork." + what + ": not possible in state " + connectionStateDetailed);
            return false;
        }
        connectionStateDetailed = ClientState.Joining;
        Send(request);
        return true;
    }

    /// <summary>
    /// becomeInactive is ignored; in PUN it lets the player stay in the room as inactive to rejoin
    /// later.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive)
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
        // Only the local state changes: nothing is sent and no OnLeftLobby is broadcast, both of
        // which PUN does.
        connectionStateDetailed = ClientState.ConnectedToMaster;
        return true;
    }

    // On the master with automaticallySyncScene the others in the room load the level too.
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

    // Made here, owned by the local player, and on the others in the room.
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (room == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room");
            return null;
        }
        // The group is not used and no OnPhotonInstantiate is called on the new object's scripts;
        // PUN sends to that interest group and makes that call.
        GameObject go = Spawn(prefabName, position, rotation, player.ID, -1);
        if (go != null)
        {
            int id = netObjects[^1].views.Select(v => v.viewID).FirstOrDefault();
            Send(new JsonObject { ["op"] = "inst", ["prefab"] = prefabName, ["id"] = id, ["pos"] = Encode(position), ["rot"] = Encode(rotation) });
        }
        return go;
    }

    // firstId < 0: number the views owner * 1000 + n.
    private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner, int firstId)
    {
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Photon: no prefab '" + prefabName + "' in Resources");
            return null;
        }
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        PhotonView[] list = go.GetComponentsInChildren<PhotonView>();
        if (list.Length == 0)
        {
            Debug.LogError("PhotonNetwork.Instantiate: prefab '" + prefabName + "' has no PhotonView");
        }
        if (firstId < 0)
        {
            lastViewId = lastViewId + list.Length >= 1000 ? 0 : lastViewId;
            firstId = owner * 1000 + lastViewId + 1;
            lastViewId += list.Length;
        }
        for (int i = 0; i < list.Length; i++)
        {
            list[i].viewID = firstId + i;
            list[i].ownerId = owner;
            views[firstId + i] = list[i];
        }
        netObjects.Add((go, owner, list));
        return go;
    }

    public static void DestroyPlayerObjects(int playerId)
    {
        // Any client may do this here; PUN lets only the master client destroy other players'
        // objects.
        DestroyLocal(playerId);
        Send(new JsonObject { ["op"] = "destroyPlayer", ["actor"] = playerId });
    }

    public static void DestroyAll()
    {
        DestroyLocal(0);
        Send(new JsonObject { ["op"] = "destroyAll" });
    }

    private static void DestroyLocal(int owner)
    {
        foreach (var n in netObjects.FindAll(o => owner == 0 || o.owner == owner))
        {
            if (n.root != null)
            {
                UnityEngine.Object.Destroy(n.root);
            }
            Array.ForEach(n.views, v => views.Remove(v.viewID));
            netObjects.Remove(n);
        }
    }

    internal static PhotonPlayer FindPlayer(int id) => room?.players.Find(p => p.ID == id);

    internal static void Send(JsonObject msg) => connection?.Send(msg);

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
        // The target is not sent, so targets other than All go out alike; PUN routes Others,
        // MasterClient and the buffered targets differently.
        Send(new JsonObject { ["op"] = "rpc", ["view"] = view.viewID, ["method"] = methodName, ["args"] = EncodeAll(args) });
        if (target == PhotonTargets.All)
        {
            ExecuteRpc(view, methodName, args);
        }
    }

    private static void ExecuteRpc(PhotonView view, string methodName, object[] args)
    {
        if (!Call(view, methodName, args, true))
        {
            Debug.LogError("RPC " + methodName + ": no [PunRPC] method with " + args.Length + " parameters on " + view.gameObject.name);
        }
    }

    // Calls it (an RPC only if [PunRPC]) on the behaviours of the view's object; false if none has it.
    private static bool Call(PhotonView view, string name, object[] args, bool rpc)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in view.GetComponentsInChildren<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = mb.gameObject == view.gameObject ? FindMethod(mb, name, args.Length) : null;
            if (method == null || (rpc && method.GetCustomAttribute<PunRPC>() == null))
            {
                continue;
            }
            found = true;
            Type[] types = method.GetParameters().Select(p => p.ParameterType).ToArray();
            object[] values = args.Select((a, i) => a is IConvertible && !types[i].IsInstanceOfType(a) ? Convert.ChangeType(a, types[i]) : a).ToArray();
            try
            {
                method.Invoke(mb, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(method.Name + ": " + e.InnerException);
            }
        }
        return found;
    }

    // As engine messages are found: most-derived declaration, public or private.
    private static MethodInfo FindMethod(object target, string name, int parameterCount)
    {
        for (Type t = target.GetType(); t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            MethodInfo found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    // Scene views (1..999) are found in the scene.
    private static PhotonView FindView(int id)
    {
        if ((!views.TryGetValue(id, out PhotonView view) || view == null) && id > 0 && id < 1000)
        {
            view = views[id] = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == id);
        }
        return view;
    }

    private static void EnsureHandler()
    {
        if (handler != null)
        {
            return;
        }
        if ((object)handler != null)
        {
            // Destroyed: the engine was restarted, and the old session is gone with its objects.
            Disconnect();
        }
        GameObject go = new GameObject("PhotonMono");
        UnityEngine.Object.DontDestroyOnLoad(go);
        handler = go.AddComponent<PhotonHandler>();
        loadingLevel = false;
    }

    private static void LeftRoomCleanup()
    {
        DestroyLocal(0);
        views.Clear();
        room = null;
        player.ID = -1;
    }

    private static void ToLobby(string callback)
    {
        connectionStateDetailed = ClientState.JoinedLobby;
        Engine.Broadcast(callback);
    }

    private static void SyncScene(string name)
    {
        if (automaticallySyncScene && !isMasterClient && !string.IsNullOrEmpty(name) && SceneManager.GetActiveScene().name != name)
        {
            loadingLevel = true;
            SceneManager.LoadScene(name);
        }
    }

    // Once a frame on the main thread: incoming messages, then the serialize stream.
    internal static void Pump()
    {
        if (lobbyAt > 0 && Environment.TickCount64 >= lobbyAt)
        {
            lobbyAt = 0;
            ToLobby("OnJoinedLobby");
        }
        PhotonConnection c = connection;
        while (c != null && c == connection && !loadingLevel && c.incoming.TryDequeue(out JsonObject msg))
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
        foreach (PhotonView v in netObjects.ToArray().SelectMany(n => n.views))
        {
            PhotonStream stream = new PhotonStream(true, null);
            // Calls OnPhotonSerializeView on every behaviour of the view's object, whatever the
            // view observes; PUN calls only observed components and none when synchronization is
            // off.
            if (v != null && v.isMine && Call(v, "OnPhotonSerializeView", new object[] { stream, new PhotonMessageInfo(time) }, false)
                && stream.data.Count > 0)
            {
                Send(new JsonObject { ["op"] = "ser", ["view"] = v.viewID, ["data"] = EncodeAll(stream.data), ["time"] = time });
            }
        }
    }

    private static void Handle(JsonObject msg)
    {
        int sender = msg["sender"] != null ? (int)msg["sender"] : 0;
        switch ((string)msg["op"])
        {
            case "lobby":
                timeOffset = (long)msg["time"] - Environment.TickCount64;
                ToLobby("OnJoinedLobby");
                break;
            case "connectFailed":
                // Only logged; PUN would call OnFailedToConnectToPhoton.
                Debug.LogWarning("Photon: cannot connect to " + connection.address + ": " + (string)msg["error"]);
                connection = null;
                connectionStateDetailed = ClientState.PeerCreated;
                break;
            case "dropped":
                // Only logged before the disconnect; PUN calls OnConnectionFail and
                // OnDisconnectedFromPhoton.
                Debug.LogWarning("Photon: connection to the server lost");
                Disconnect();
                break;
            case "joinFailed":
                ToLobby("OnPhotonRandomJoinFailed");
                break;
            case "joined":
                room = new Room { name = (string)msg["room"], MaxPlayers = (int)msg["max"], isOpen = (bool)msg["open"] };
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
                // The creator of a room gets no OnCreatedRoom before this, as it would in PUN.
                Engine.Broadcast("OnJoinedRoom");
                break;
            case "left":
                // As in PUN the lobby comes back a moment later (a random join then misses this room).
                LeftRoomCleanup();
                // No OnLeftRoom is broadcast here, unlike PUN.
                connectionStateDetailed = ClientState.ConnectingToMasterserver;
                lobbyAt = Environment.TickCount64 + 500;
                break;
            case "playerJoined" when room != null:
                PhotonPlayer joined = new PhotonPlayer((int)msg["actor"]);
                room.players.Add(joined);
                // A new master arriving here or with playerLeft is taken silently, without the
                // OnMasterClientSwitched that PUN broadcasts.
                room.masterId = (int)msg["master"];
                Engine.Broadcast("OnPhotonPlayerConnected", joined);
                break;
            case "playerLeft" when room != null:
                int actor = (int)msg["actor"];
                PhotonPlayer gone = FindPlayer(actor) ?? new PhotonPlayer(actor);
                room.players.Remove(gone);
                room.masterId = (int)msg["master"];
                DestroyLocal(actor);
                Engine.Broadcast("OnPhotonPlayerDisconnected", gone);
                break;
            case "inst":
                if (FindView((int)msg["id"]) == null)
                {
                    Spawn((string)msg["prefab"], (Vector3)Decode(msg["pos"]), (Quaternion)Decode(msg["rot"]), sender, (int)msg["id"]);
                }
                break;
            case "destroyPlayer":
                DestroyLocal((int)msg["actor"]);
                break;
            case "destroyAll":
                DestroyLocal(0);
                break;
            case "scene" when room != null:
                room.scene = (string)msg["name"];
                SyncScene(room.scene);
                break;
            case "rpc":
                PhotonView target = FindView((int)msg["view"]);
                if (target == null)
                {
                    Debug.LogWarning("Photon: RPC " + (string)msg["method"] + " for view " + (int)msg["view"] + ", which does not exist here");
                    break;
                }
                ExecuteRpc(target, (string)msg["method"], DecodeAll(msg["args"]).ToArray());
                break;
            case "ser":
                PhotonView view = FindView((int)msg["view"]);
                if (view != null)
                {
                    PhotonMessageInfo info = new PhotonMessageInfo((double)msg["time"]);
                    Call(view, "OnPhotonSerializeView", new object[] { new PhotonStream(false, DecodeAll(msg["data"])), info }, false);
                }
                break;
        }
    }

    // A value on the wire: [type tag, value or components], e.g. ["i", 1], ["v3", x, y, z], ["n"].
    private static JsonArray Encode(object value) => value switch
    {
        null => new JsonArray("n"),
        int i => new JsonArray("i", i),
        float f => new JsonArray("f", f),
        double d => new JsonArray("d", d),
        bool b => new JsonArray("b", b),
        string s => new JsonArray("s", s),
        Vector2 v => new JsonArray("v2", v.x, v.y),
        Vector3 v => new JsonArray("v3", v.x, v.y, v.z),
        Quaternion q => new JsonArray("q", q.x, q.y, q.z, q.w),
        _ => throw new ArgumentException("Photon stand-in cannot send a " + value.GetType().Name)
    };

    private static object Decode(JsonNode node)
    {
        JsonArray a = (JsonArray)node;
        float F(int i) => (float)a[i];
        switch ((string)a[0])
        {
            case "i": return (int)a[1];
            case "f": return F(1);
            case "d": return (double)a[1];
            case "b": return (bool)a[1];
            case "s": return (string)a[1];
            case "v2": return new Vector2(F(1), F(2));
            case "v3": return new Vector3(F(1), F(2), F(3));
            case "q": return new Quaternion(F(1), F(2), F(3), F(4));
        }
        return null;
    }

    /// <summary>
    /// A value of any type Encode has no case for, such as byte, long, an array or a PhotonPlayer,
    /// throws here, though PUN's serializer carries them.
    /// </summary>
    private static JsonArray EncodeAll(IEnumerable<object> values) => new JsonArray(values.Select(v => (JsonNode)Encode(v)).ToArray());

    private static List<object> DecodeAll(JsonNode node) => ((JsonArray)node).Select(Decode).ToList();
}
