// Stand-in for the game's network layer: ZNet, ZNetPeer, ZRpc, ZRoutedRpc, ZNetView, ZDO, ZDOID, ZDOMan, ZDOVars, ZPackage (game, not rebuilt).
// One process: a call is queued at the connection's other end and handled when that end's ZNet updates its peers;
// routed RPCs run this peer's own handlers and go from a client to the server, which passes them on to the other peers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_isServer = true, m_isDedicated;
    public List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public HashSet<string> m_adminList = new HashSet<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    /// <summary>Each frame every connection handles the calls that reached it.</summary>
    void Update()
    {
        foreach (ZNetPeer peer in m_peers.ToArray()) peer.m_rpc.Update();
    }

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
    public bool IsAdmin(string hostName) => m_adminList.Contains(hostName);
    public ZNetPeer GetServerPeer() => m_isServer || m_peers.Count == 0 ? null : m_peers[0];
    public int GetNrOfPlayers() => m_peers.Count + (m_isDedicated ? 0 : 1);

    /// <summary>A connection: the peer joins and the routed RPCs learn of it.</summary>
    public void AddPeer(ZNetPeer peer)
    {
        m_peers.Add(peer);
        ZRoutedRpc.instance.AddPeer(peer);
    }
}

public class ISocket
{
    public string m_hostName = "";
    public string GetHostName() => m_hostName;
}

/// <summary>A network message's data.</summary>
public class ZPackage { }

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public ZRpc m_rpc;

    public ZNetPeer(ISocket socket) => m_rpc = new ZRpc(socket);
}

public class ZRpc
{
    public class RpcMethod
    {
        public delegate void Method(ZRpc rpc);
    }

    public ISocket m_socket;
    /// <summary>The other end of the connection, whose handlers our Invoke calls reach.</summary>
    public ZRpc m_remote;
    public Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();
    public Queue<(string, object[])> m_received = new();

    public ZRpc(ISocket socket) => m_socket = socket;

    public ISocket GetSocket() => m_socket;
    public bool IsConnected() => m_remote != null;
    public void Register(string name, RpcMethod.Method f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name.GetStableHashCode()] = f;

    public void Invoke(string method, params object[] parameters) => m_remote?.m_received.Enqueue((method, parameters));

    /// <summary>Handles the calls received, each by the handler registered under its name.</summary>
    public void Update()
    {
        while (m_received.Count > 0)
        {
            (string method, object[] parameters) = m_received.Dequeue();
            if (m_functions.TryGetValue(method.GetStableHashCode(), out Delegate f)) f.DynamicInvoke([this, .. parameters]);
        }
    }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public static long Everybody = 0L;
    public long m_id = ZDOMan.GetSessionID();
    public List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;

    /// <summary>A connected peer: routed calls it sends are routed here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPeer(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.m_functions["RoutedRPC".GetStableHashCode()] = new Action<ZRpc, long, long, string, object[]>((_, sender, target, method, args) => Route(sender, target, method, args));
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) => Route(m_id, targetPeerID, methodName, parameters);

    /// <summary>Runs the handler here when sent to everybody or this peer. A client sends its own calls to the server;
    /// the server passes each call on to the other peers it is for.</summary>
    void Route(long sender, long target, string methodName, object[] parameters)
    {
        if (target == Everybody || target == m_id) Handle(sender, methodName, parameters);
        bool server = ZNet.instance.IsServer();
        if (target == m_id || !server && sender != m_id) return;
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_uid != sender && (!server || target == Everybody || target == peer.m_uid)) peer.m_rpc.Invoke("RoutedRPC", sender, target, methodName, parameters);
    }

    void Handle(long sender, string methodName, object[] parameters)
    {
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f)) f.DynamicInvoke([sender, .. parameters]);
    }
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    public void Awake() => m_zdo = ZDOMan.instance.CreateNewZDO();

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.m_owner == ZDOMan.GetSessionID();
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public static ZDOID None = default;

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool IsNone() => UserID == 0L && ID == 0u;
    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public override bool Equals(object o) => o is ZDOID z && z == this;
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
}

/// <summary>An object's synced values, by key hash.</summary>
public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    public uint DataRevision;
    public Dictionary<int, object> m_values = new Dictionary<int, object>();

    public void Set(string name, object value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, object value)
    {
        m_values[hash] = value;
        DataRevision++;
    }

    public T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name.GetStableHashCode(), defaultValue);
    public bool GetString(int hash, out string value) => (value = Get<string>(hash, null)) != null;
}

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();
    public long m_sessionID = 1L;
    public uint m_nextUid = 1u;
    public Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public static long GetSessionID() => instance.m_sessionID;

    public ZDO CreateNewZDO()
    {
        ZDO zdo = new ZDO { m_uid = new ZDOID(m_sessionID, m_nextUid++), m_owner = m_sessionID };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
}

public static class ZDOVars
{
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_visual = "visual".GetStableHashCode();
}
