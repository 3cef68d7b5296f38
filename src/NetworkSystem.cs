/*
 * Drives the lobby and every networked action through Unity's Network API and RPCs on one
 * NetworkView. The host starts a server and registers it with the master server. Clients poll the
 * host list, connect, then ask the server through SendAllPlayers to replay JoinPlayer for avatars
 * already present. Once enough clients are connected, the server sends LaunchGame with a random
 * guardian role and random content for each room. A turn runs as ChooseDestination to the server,
 * MoveToDestination to all, and RefreshPlayer to others on arrival. UpdateDisplay switches menus
 * by GameSystem.State and peer type.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NetworkSystem : MonoBehaviour {
    /// <summary>
    /// Remembers the room each player last focused, so the next FocusRoom can clear its highlight
    /// first.
    /// </summary>
    public static Dictionary<NetworkPlayer, RoomLayout> focusedRooms = new Dictionary<NetworkPlayer, RoomLayout>();

    static NetworkSystem _instance;
    public static NetworkView MyNetworkView {
        get {
            return _instance._networkView;
        }
    }

    public GameObject m_playerPrefab;
    public GameObject m_enterName;
    public InputField m_userNameField;
    public string m_userName;
    public GameObject m_menuConnect;
    public Text m_status;
    public GameObject m_titleScreen;
    public GameObject m_menuWait;
    public int m_playerCountNeed;
    public GameObject button_go;
    public GameObject m_map;

    /// <summary>
    /// Three colors filled in Start, one for each player index from 0 to 2.
    /// </summary>
    List<Color> _colors = new List<Color>();
    public static List<Color> Colors {
        get {
            return _instance._colors;
        }
    }

    HostData[] hostList;

    Dictionary<NetworkPlayer, GameObject> players = new Dictionary<NetworkPlayer, GameObject>();
    /// <summary>
    /// Maps each NetworkPlayer to its spawned avatar. JoinPlayer fills it and OnPlayerDisconnected
    /// empties it, and GameSystem iterates it for counts and movement.
    /// </summary>
    public static Dictionary<NetworkPlayer, GameObject> Players {
        get {
            return _instance.players;
        }
    }

    public List<RoomLayout> m_startPos;

    public NetworkPeerType m_state;
    NetworkView _networkView;

    void Start () {
        _instance = this;
        _colors.Add(new Color(1, 0, 0));
        _colors.Add(new Color(0, 1, 0));
        _colors.Add(new Color(0, 0, 1));

        UpdateDisplay();

        // _networkView is cached after UpdateDisplay, which does not use it.
        _networkView = networkView;
	}

    void Update() {
        // Menus are redrawn only when the peer type changes, such as on connecting or
        // disconnecting.
        if (m_state != Network.peerType) {
            m_state = Network.peerType;
            UpdateDisplay();
        }

        if (m_state == NetworkPeerType.Server) {
            // On the server, Network.connections counts clients only. So the match starts at
            // m_playerCountNeed - 1 clients; with 4 needed, that is 3 clients. The State check
            // stops a relaunch once LaunchGame has moved State off None.
            if (Network.connections.Length == (m_playerCountNeed - 1)) {
                if (GameSystem.State == GameState.None) {
                    // Random.Range with int bounds 0 and 2 returns 0 or 1, so the guardian is evil
                    // half the time.
                    _networkView.RPC("LaunchGame", RPCMode.All, Random.Range(0, 2) == 0);
                    UpdateDisplay();

                    InitMapContent();
                }
            }
        }
    }

    /// <summary>
    /// Writes host names into existing children of m_menuConnect in order. Hosts beyond the child
    /// count get no button, and unused buttons keep their previous text.
    /// </summary>
    void OnMasterServerEvent(MasterServerEvent msEvent) {
        if (msEvent == MasterServerEvent.HostListReceived) {
            hostList = MasterServer.PollHostList();
            for (int i = 0; i < Mathf.Min(m_menuConnect.transform.childCount, hostList.Length);  i++) {
                Transform child = m_menuConnect.transform.GetChild(i);
                Text label = child.GetComponentInChildren<Text>();
                label.text = hostList[i].gameName;            
            }
        }
    }

            

    /// <summary>
    /// Every panel is hidden first, so exactly the panels chosen below stay visible. In None, the
    /// name entry, connect menu or wait menu is chosen by name and peer type; any later state shows
    /// the map.
    /// </summary>
    public void UpdateDisplay() {

        m_map.SetActive(false);
        m_menuConnect.SetActive(false);
        m_enterName.SetActive(false);
        m_menuWait.SetActive(false);
        m_titleScreen.SetActive(false);

        if (GameSystem.State == GameState.None || GameSystem.State == GameState.Init) {
            m_titleScreen.SetActive(true);
        }

        if (GameSystem.State == GameState.None) {
            if (string.IsNullOrEmpty(m_userName)) {
                m_enterName.SetActive(true);
            } else if (Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Connecting) {          
                m_menuConnect.SetActive(true);             
            } else {
                m_menuWait.SetActive(true);
            }
        } else {
            m_map.SetActive(true);
        }

        if (Network.peerType == NetworkPeerType.Disconnected) {
            m_status.text = "Status: Disconnected";
        } else if (Network.peerType == NetworkPeerType.Connecting) {
            m_status.text = "Status: Connecting";
        } else if (Network.peerType == NetworkPeerType.Server) {
            m_status.text = "Status: Connected as Server";
        } else if (Network.peerType == NetworkPeerType.Client) {
            m_status.text = "Status: Connected as Client";
        }
    }

    public void Disconnect() {
        // Gives connected peers 200 ms to be told before the connection closes.
        Network.Disconnect(200);
    }

    public void Refresh() {
        // The host list arrives later through OnMasterServerEvent.
        MasterServer.RequestHostList("WhatDoWeDoMaster");
    }

    [RPC]
    public void MoveToDestination(NetworkPlayer player) {
        if (Network.player == player) {
            GameSystem.State = GameState.Movement;
        }
        Players[player].GetComponent<PlayerMove>().MoveToDestination();
    }

    [RPC]
    void SetContentRoom(int p_index, string p_type) {
        RoomLayout resolveRoom = GameSystem.AllRooms().Find(r => r.m_id == p_index);
        resolveRoom.SetContent(p_type);
    }

    [RPC]
    public void LaunchGame(bool p_badAngel) {
        GameSystem.InitGame(p_badAngel);
        UpdateDisplay();
    }

    [RPC]
    public void GameOver(int reason_index) {

        GameSystem.State = GameState.GameOver;

        EndGame reason = (EndGame)reason_index;
        if (reason == EndGame.TimerEnd) {
            GameSystem.WinScreenStatic(false);
        } else {
            if (Network.isServer) {
                GameSystem.WinScreenStatic(reason == EndGame.GoodGuardianWin || reason == EndGame.EvilGuardianWin);
            } else {
                GameSystem.WinScreenStatic(reason == EndGame.EvilGuardianLose || reason == EndGame.GoodGuardianWin);
            }
        }        
    }

    public void Create() {
        // Accepts m_playerCountNeed - 1 connections on port 25000, with NAT punchthrough only when
        // the machine has no public address.
        Network.InitializeServer(m_playerCountNeed - 1, 25000, !Network.HavePublicAddress());
        // Registers under the same game type string that Refresh queries, with the user name as
        // the game name listed to clients.
        MasterServer.RegisterHost("WhatDoWeDoMaster", m_userName);
    }

    void OnServerInitialized() {
        UpdateDisplay();
        Debug.Log("Server Initializied");
    }

    /// <summary>
    /// Picks, for each room, one random RoomContent of the room's type and sends it to all peers,
    /// so everyone shares the server's random choice.
    /// </summary>
    void InitMapContent() {
        foreach (RoomLayout room in GameSystem.AllRooms()) {
            List<RoomContent> contents = GameSystem.AllRoomsContent.FindAll(r => r.m_type == room.m_type);
            RoomContent content = contents[Random.Range(0, contents.Count)];
            _networkView.RPC("SetContentRoom", RPCMode.All, room.m_id, content.name);
        }
    }

    /// <summary>
    /// The server picks the lowest index no avatar holds. With avatars at 0 and 2 it picks 1, so a
    /// slot freed by a disconnect is reused; the index picks the start room and, in JoinPlayer, the
    /// color.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer net_player)
    {
        if (Network.isServer) {
            NetworkViewID newPlayerView = Network.AllocateViewID();
            int index = 0;
            while (new List<GameObject>(players.Values).Exists(p => p.GetComponent<PlayerMove>().m_index == index)) {
                index++;
            }
            RoomLayout startPosition = m_startPos[index];
            Vector3 startPositionPos = startPosition.transform.position;
            // Sent to All, so the server and every client, including the newcomer, spawn the
            // avatar with the same view ID.
            networkView.RPC("JoinPlayer", RPCMode.All, newPlayerView, startPosition.m_id, startPositionPos,  net_player, index);
        }
    }

    /// <summary>
    /// A living player who leaves mid-match before choosing still counts as a response, so the
    /// round can continue. This runs before the avatar is removed from Players.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer net_player) {
        PlayerMove playerMove = players[net_player].GetComponent<PlayerMove>();
        if (GameSystem.State != GameState.None && playerMove.m_hp > 0 && playerMove.m_destination == null) {
            GameSystem.ReceiveResponse();
        }
        Destroy(players[net_player]);
        players.Remove(net_player);
    }

    [RPC]
    void JoinPlayer(NetworkViewID newPlayerView, int p_roomId, Vector3 pos, NetworkPlayer p, int p_index) {
        RoomLayout startPos = GameSystem.AllRooms().Find(r => r.m_id == p_roomId);

        GameObject newPlayer = Instantiate(m_playerPrefab, pos, Quaternion.identity) as GameObject;
        PlayerMove playerMove = newPlayer.GetComponent<PlayerMove>();

        newPlayer.GetComponent<NetworkView>().viewID = newPlayerView;

        playerMove.m_netPlayer = p;
        playerMove.m_index = p_index;
        playerMove.m_color = Colors[playerMove.m_index];
        playerMove.m_room = startPos;
        newPlayer.tag = "Player";

        Players.Add(p, newPlayer);
    }

    [RPC]
    void SendAllPlayers(NetworkMessageInfo info) {
        if (Network.isServer) {
            GameObject[] allPlayer = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject player in allPlayer) {
                NetworkPlayer netPlayer = player.GetComponent<PlayerMove>().m_netPlayer;
                NetworkViewID netPlayerViewId = player.GetComponent<NetworkView>().viewID;
                if (netPlayer.ToString() != info.sender.ToString()) {
                    PlayerMove playerMove = player.GetComponent<PlayerMove>();
                    networkView.RPC("JoinPlayer", info.sender, netPlayerViewId, playerMove.m_room.m_id, player.transform.position, netPlayer, playerMove.m_index);
                } 
            }
        }
    }

    [RPC]
    void NextMove() {

    }

    [RPC]
    public void ChooseDestination(NetworkPlayer p_player, int p_destinationId) {
        if (Network.isServer) {
            GameObject player = players[p_player];
            PlayerMove playerMove = player.GetComponent<PlayerMove>();

            playerMove.m_destination = GameSystem.AllRooms().Find(r => r.m_id == p_destinationId);

            GameSystem.ReceiveResponse();
        }
    }

    [RPC]
    public void FocusRoom(int p_idRoom, NetworkPlayer p_player) {

        if (focusedRooms.ContainsKey(p_player)) {
            RoomLayout room = focusedRooms[p_player];
            focusedRooms.Remove(p_player);
            room.LooseFocus();
        }

        RoomLayout focusRoom = GameSystem.AllRooms().Find(r => r.m_id == p_idRoom);
        GameObject playerObject = players[p_player];
        PlayerMove playerMove = playerObject.GetComponent<PlayerMove>();
        focusRoom.Focus(Colors[playerMove.m_index]);

        focusedRooms[p_player] = focusRoom;
    }

    public void JoinServer(int p_index) {
        // p_index is a position in the last polled host list, which matches the button order set
        // in OnMasterServerEvent.
        Network.Connect(hostList[p_index]);
    }

    void OnConnectedToServer() {
        UpdateDisplay();
        // Asks the server for the avatars that were present before this client joined.
        networkView.RPC("SendAllPlayers", RPCMode.Server);
    }

    public void Go() {
        // State stays Waiting locally until the server's MoveToDestination puts this client into
        // Movement.
        GameSystem.State = GameState.Waiting;
        _networkView.RPC("ChooseDestination", RPCMode.Server, Network.player, RoomLayout.m_selected.m_id);        
    }

    [RPC]
    public void RefreshPlayer(NetworkPlayer net_player, int room_id, int hp) {
        if (Network.isClient) {
            GameObject playerObject = players[net_player];
            PlayerMove playerMove = playerObject.GetComponent<PlayerMove>();
            List<RoomLayout> rooms = GameSystem.AllRooms();
            RoomLayout room = rooms.Find(r => r.m_id == room_id);
            if (net_player != Network.player) {
                playerMove.m_hp = hp;
                playerMove.m_room = room;
                playerMove.m_destination = null;
            }

            foreach (RoomLayout roomLayout in rooms) {
                roomLayout.UpdateSelector();
            }
        }
    }

    public void SetUserName() {
        m_userName = m_userNameField.text;
        UpdateDisplay();
    }
}
