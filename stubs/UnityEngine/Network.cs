// Stand-in for the engine's networking: copies of the game joined over loopback TCP; the master server is a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine;

public enum NetworkPeerType { Disconnected, Server, Client, Connecting }

public enum RPCMode { Server, Others, All }

public enum MasterServerEvent { HostListReceived }

public class RPCAttribute : Attribute {
}

public record struct NetworkPlayer(int m_id) {
    public override string ToString() => m_id.ToString();
}

public record struct NetworkViewID(int m_id);

public struct NetworkMessageInfo {
    public NetworkPlayer sender;
}

public class HostData {
    public string gameName;
    public int port;
}

// m_target is a player's id, or -1 for m_mode.
record Call(string m_name, int m_view, int m_sender, int m_target, RPCMode m_mode, object[] m_args);

public class NetworkView : Component {
    internal static int _sceneViews;
    public NetworkViewID viewID = new NetworkViewID(++_sceneViews);

    public void RPC(string p_name, RPCMode p_mode, params object[] p_args) => Network.Send(new Call(p_name, viewID.m_id, Network.player.m_id, -1, p_mode, p_args));

    public void RPC(string p_name, NetworkPlayer p_target, params object[] p_args) => Network.Send(new Call(p_name, viewID.m_id, Network.player.m_id, p_target.m_id, RPCMode.Server, p_args));
}

public static class Network {
    record Peer(TcpClient m_client, StreamWriter m_writer, int m_id) {
        public bool m_ready;
    }

    static JsonSerializerOptions _json = new JsonSerializerOptions { IncludeFields = true };
    static List<Peer> _peers = new List<Peer>();
    static TcpListener _listener;
    static int _lastPlayer;
    static int _lastView = 1000;
    internal static int _port;

    public static NetworkPeerType peerType { get; private set; }
    public static NetworkPlayer player { get; private set; }
    public static NetworkPlayer[] connections => _peers.Where(p => p.m_ready).Select(p => new NetworkPlayer(p.m_id)).ToArray();
    public static bool isServer => peerType == NetworkPeerType.Server;
    public static bool isClient => peerType == NetworkPeerType.Client;

    /// <summary>
    /// Always false here; Unity reports whether the machine has a public address.
    /// </summary>
    public static bool HavePublicAddress() => false;

    public static NetworkViewID AllocateViewID() => new NetworkViewID(++_lastView);

    /// <summary>
    /// Listens only on loopback and ignores p_useNat, which in Unity turns on NAT punchthrough.
    /// </summary>
    public static void InitializeServer(int p_connections, int p_port, bool p_useNat) {
        _listener = new TcpListener(IPAddress.Loopback, _port = p_port);
        _listener.Start();
        peerType = NetworkPeerType.Server;
        TcpListener listener = _listener;
        Task.Run(() => {
            while (true) {
                TcpClient client = listener.AcceptTcpClient();
                Engine.Post(() => {
                    if (_peers.Count < p_connections) {
                        Greet(Open(client, ++_lastPlayer), _lastPlayer);
                    } else {
                        client.Close();
                    }
                });
            }
        });
        Engine.Post(() => Engine.Broadcast("OnServerInitialized"));
    }

    /// <summary>
    /// Joins the host's port on loopback and returns nothing; Unity connects to the host's address
    /// and returns a NetworkConnectionError.
    /// </summary>
    public static void Connect(HostData p_host) {
        TcpClient client = new TcpClient();
        client.Connect(IPAddress.Loopback, p_host.port);
        peerType = NetworkPeerType.Connecting;
        Open(client, 0).m_ready = true;
    }

    /// <summary>
    /// p_timeout is ignored and no OnDisconnectedFromServer is sent, which Unity sends on
    /// disconnecting.
    /// </summary>
    public static void Disconnect(int p_timeout) {
        _peers.ForEach(p => p.m_client.Close());
        _peers.Clear();
        _listener?.Stop();
        MasterServer.Unregister();
        peerType = NetworkPeerType.Disconnected;
        player = new NetworkPlayer(0);
    }

    static Peer Open(TcpClient p_client, int p_id) {
        Peer peer = new Peer(p_client, new StreamWriter(p_client.GetStream()) { AutoFlush = true }, p_id);
        _peers.Add(peer);
        StreamReader reader = new StreamReader(p_client.GetStream());
        Task.Run(() => {
            while (true) {
                Call call = JsonSerializer.Deserialize<Call>(reader.ReadLine() ?? throw new EndOfStreamException(), _json);
                Engine.Post(() => Receive(peer, call));
            }
        }).ContinueWith(t => Engine.Post(() => Drop(peer)));
        return peer;
    }

    static void Drop(Peer p_peer) {
        if (_peers.Remove(p_peer) && isServer && p_peer.m_ready) {
            Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(p_peer.m_id));
        } else if (_peers.Count == 0 && !isServer) {
            Disconnect(0);
        }
    }

    static void Write(Peer p_peer, Call p_call) {
        try {
            p_peer.m_writer.WriteLine(JsonSerializer.Serialize(p_call, _json));
        } catch (Exception) {
            Drop(p_peer);
        }
    }

    // The server greets a client with its player; the client greets back after OnConnectedToServer, then counts.
    static void Greet(Peer p_peer, int p_id) => Write(p_peer, new Call("", 0, p_id, -1, RPCMode.Server, new object[0]));

    static void Receive(Peer p_peer, Call p_call) {
        if (p_call.m_name != "") {
            Deliver(p_call);
        } else if (isServer) {
            p_peer.m_ready = true;
            Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(p_peer.m_id));
        } else {
            player = new NetworkPlayer(p_call.m_sender);
            peerType = NetworkPeerType.Client;
            Engine.Broadcast("OnConnectedToServer");
            Greet(p_peer, p_call.m_sender);
        }
    }

    // All runs at once on the sender; a client sends calls to the server.
    internal static void Send(Call p_call) {
        if (p_call.m_target < 0 && p_call.m_mode == RPCMode.All) {
            Run(p_call);
        }
        if (isServer) {
            Deliver(p_call);
        } else if (isClient) {
            Write(_peers[0], p_call);
        }
    }

    // The server runs what is meant for it and relays the rest.
    static void Deliver(Call p_call) {
        bool own = p_call.m_sender == player.m_id;
        if (!isServer || p_call.m_target == player.m_id || p_call.m_target < 0 && (!own || p_call.m_mode == RPCMode.Server)) {
            Run(p_call);
        }
        if (isServer && (p_call.m_target > 0 || p_call.m_mode != RPCMode.Server)) {
            foreach (Peer peer in _peers.Where(p => p_call.m_target < 0 ? p.m_ready && p.m_id != p_call.m_sender : p.m_id == p_call.m_target).ToList()) {
                Write(peer, p_call);
            }
        }
    }

    static void Run(Call p_call) {
        NetworkView view = Object.FindObjectsOfType<NetworkView>().First(v => v.viewID.m_id == p_call.m_view);
        foreach (Component component in view.gameObject._components) {
            MethodInfo method = component.GetType().GetMethod(p_call.m_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method?.GetCustomAttribute<RPCAttribute>() != null) {
                object[] args = method.GetParameters().Select((p, i) => i == p_call.m_args.Length ? new NetworkMessageInfo { sender = new NetworkPlayer(p_call.m_sender) }
                    : p_call.m_args[i] is JsonElement json ? json.Deserialize(p.ParameterType, _json) : p_call.m_args[i]).ToArray();
                Engine.Run(() => method.Invoke(component, args));
            }
        }
    }
}

public static class MasterServer {
    static HostData[] _hosts = new HostData[0];
    static string _registered;

    static string Folder(string p_gameType) => Path.Combine(Path.GetTempPath(), "master-server", p_gameType);

    /// <summary>
    /// Hosts are files named by port in a temp folder, so only copies on this machine see them;
    /// Unity registers with a master server over the network.
    /// </summary>
    public static void RegisterHost(string p_gameType, string p_gameName) {
        if (Network.isServer) {
            Directory.CreateDirectory(Folder(p_gameType));
            File.WriteAllText(_registered = Path.Combine(Folder(p_gameType), Network._port.ToString()), p_gameName);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Unregister();
        }
    }

    /// <summary>
    /// The list is read at once and the event comes on the next frame; Unity fetches it from the
    /// master server.
    /// </summary>
    public static void RequestHostList(string p_gameType) {
        Directory.CreateDirectory(Folder(p_gameType));
        _hosts = Directory.GetFiles(Folder(p_gameType)).Select(f => new HostData { gameName = File.ReadAllText(f), port = int.Parse(Path.GetFileName(f)) }).ToArray();
        Engine.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived));
    }

    public static HostData[] PollHostList() => _hosts;

    internal static void Unregister() {
        if (_registered != null) {
            File.Delete(_registered);
        }
        _registered = null;
    }
}
