/*
 * Holds the match state that every script reads and runs the rules on the server. InitGame,
 * reached through the LaunchGame RPC, resets the timer, stores the guardian's role and moves the
 * state to Choice. Each server frame, Update runs the timer, counts dead and exited players and
 * broadcasts a GameOver RPC once an end condition holds. WinScreen then shows one of four panels
 * by role and outcome. ReceiveResponse gathers the round's choices and has NextMovement send one
 * MoveToDestination RPC per entry in Players; static members go through _instance, set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameSystem : MonoBehaviour {

    bool _endScreen = false;
    public GameObject m_tuto;

    public GameObject m_survivalWin;
    public GameObject m_survivalLose;
    public GameObject m_guardianWin;
    public GameObject m_guardianLose;

    public static GameSystem _instance;

    public GameObject m_objectiveMaster;  
    public Text m_objectiveText; 

    public Light m_light;

    public Button m_buttonGo;
    public NetworkSystem m_networkSystem;
    public Text m_timeLabel;

    static List<RoomContent> _allRoomsContent;
    /// <summary>
    /// Loaded on first access from every RoomContent asset in any Resources folder (an empty path
    /// loads the whole tree), then cached for the rest of the run.
    /// </summary>
    public static List<RoomContent> AllRoomsContent {
        get {
            if (_allRoomsContent == null) {
                _allRoomsContent = new List<RoomContent>();
                _allRoomsContent.AddRange(Resources.LoadAll<RoomContent>(string.Empty));
            }
            return _allRoomsContent;
        }
    }

    public int _movementIndex = 0;
    public static int MovementIndex;

    List<RoomLayout> _rooms = new List<RoomLayout>();

    public static List<RoomLayout> AllRooms() {
        return _instance._rooms;
    }

    public List<RoomLayout> m_startPos;

    GameState _state;
    /// <summary>
    /// Reads and writes go to the scene instance, so this is only usable after Awake has set
    /// _instance.
    /// </summary>
    public static GameState State {
        get {
            return _instance._state;
        }
        set {
            _instance._state = value;
        }
    }

    public GameObject m_playerPrefab;
    public PlayersDisplay m_playersDisplay;


    public static void ActiveButtonGo() {
        _instance.m_buttonGo.gameObject.SetActive(true);
    }

    /// <summary>
    /// Awake runs before any Start, so _instance and the room list are ready when
    /// NetworkSystem.Start calls UpdateDisplay, which reads State.
    /// </summary>
    void Awake() {
        _instance = this;
        _rooms.AddRange(FindObjectsOfType<RoomLayout>());
    }

    public static void InitGame(bool p_badAngel) {

        // The server sees the map fully lit; clients get black ambient light.
        if (Network.isServer) {
            RenderSettings.ambientLight = Color.white;
        } else if (Network.isClient) {
            RenderSettings.ambientLight = Color.black;
        }

        // Init is replaced by Choice within this same call, so UpdateDisplay below already sees
        // Choice and shows the map instead of the title screen.
        _instance._state = GameState.Init;
        _instance._timeCurrent = _instance.m_timeTotal;
        _instance._badAngel = p_badAngel;

        _instance._state = GameState.Choice;
        _instance.m_networkSystem.UpdateDisplay();

        // Builds one status cell per entry in Players, in dictionary order.
        List<PlayerMove> players = new List<PlayerMove>();

        foreach (KeyValuePair<NetworkPlayer, GameObject> player in NetworkSystem.Players) {
            players.Add(player.Value.GetComponent<PlayerMove>());
        }
        _instance.m_playersDisplay.UpdateDisplay(players);
    }

    public int m_timeTotal;
    private float _timeCurrent;

    int _nbResponse = 0;

    RoomLayout _exit;

    public bool _badAngel = false;

    public static void WinScreenStatic(bool p_win) {
        _instance.WinScreen(p_win);
    }

    /// <summary>
    /// _endScreen latches, so only the first outcome is ever shown. For example, a client that has
    /// already shown its loss on death ignores a later GameOver RPC.
    /// </summary>
    public void WinScreen(bool p_win) {
        if (!_endScreen) {
            _endScreen = true;
            // The server plays the guardian and gets the guardian panels; any other peer gets the
            // survival ones.
            if (Network.isServer) {
                if (p_win) {
                    m_guardianWin.SetActive(true);
                } else {
                    m_guardianLose.SetActive(true);
                }
            } else {
                if (p_win) {
                    m_survivalWin.SetActive(true);
                } else {
                    m_survivalLose.SetActive(true);
                }
            }
        }       
    }

    void Update() {
        if (Network.isServer || Network.isClient) {
            m_tuto.SetActive(false);
        }

        if (Network.isServer && State != GameState.None) {
            m_objectiveMaster.SetActive(true);


            if (_badAngel) {
                m_objectiveText.text = "Kill them";
            } else {
                m_objectiveText.text = "Help them";
            }
        } else {
            m_objectiveMaster.SetActive(false);
        }
 
        // The Go button appears only for a living client in Choice, and it can be clicked only
        // once a room is selected.
        m_buttonGo.gameObject.SetActive(Network.isClient && State == GameState.Choice && PlayerMove.IsAlive);

        m_buttonGo.interactable = RoomLayout.m_selected != null;

        // Only the server runs the clock and checks end conditions; outcomes reach every peer
        // through TerminateGame.
        if (Network.isServer && State != GameState.None && State != GameState.GameOver) {
            _timeCurrent -= Time.deltaTime;
            _timeCurrent = Mathf.Max(0, _timeCurrent);

            // Example: 125.7 s left casts to 125, giving 2 min and 5 s, which shows as 2:05.
            int min = (int)_timeCurrent / 60;
            int sec = (int)_timeCurrent % 60;
            m_timeLabel.text = string.Format("{0:0}:{1:00}", min, sec);

            // Several end conditions can each send TerminateGame in the same frame; WinScreen's
            // latch keeps only the first outcome shown.
            if (_timeCurrent <= 0) {
                TerminateGame(EndGame.TimerEnd);
            }

            int nbPlayerDead = 0;
            int nbPlayerExit = 0;
            // nbPlayers is one less than the Players count. With 3 entries, an evil guardian wins
            // at 2 dead, and a good guardian wins at 2 exits.
            int nbPlayers = NetworkSystem.Players.Count - 1;
            foreach (KeyValuePair<NetworkPlayer, GameObject> item in NetworkSystem.Players) {
                PlayerMove playerMove = item.Value.GetComponent<PlayerMove>();
                if (playerMove.m_hp <= 0) {
                    nbPlayerDead++;
                } else if (playerMove.m_room.m_typeSelected.m_type == RoomType.Exit) {
                    nbPlayerExit++;
                }
            }

            if (nbPlayerDead > 0 && nbPlayerDead >= nbPlayers && _badAngel) {
                TerminateGame(EndGame.EvilGuardianWin);
            }

            // When every entry has exited, the match ends for either role. For a good guardian,
            // nbPlayers exits are already enough.
            if (nbPlayerExit > 0) {
                if (nbPlayerExit >= NetworkSystem.Players.Count) {
                    if (_badAngel) {
                        TerminateGame(EndGame.EvilGuardianLose);
                    } else {
                        TerminateGame(EndGame.GoodGuardianWin);
                    }
                } else {
                    if (!_badAngel && nbPlayerExit >= nbPlayers) {
                        TerminateGame(EndGame.GoodGuardianWin);
                    }
                }
            }
        }
    }

    private void TerminateGame(EndGame reason) {
        // The reason is sent as an int, and GameOver on each peer casts it back to EndGame.
        NetworkSystem.MyNetworkView.RPC("GameOver", RPCMode.All, (int)reason);
    }

    /// <summary>
    /// Counts destination choices for the round on the server. Calls come from ChooseDestination
    /// and from a living player who disconnects before choosing. nbNotMoving starts at 1, so the
    /// threshold is the Players count minus the dead: 3 entries with 1 dead need 2 responses.
    /// </summary>
    public static void ReceiveResponse() {
        _instance._nbResponse++;

        int nbNotMoving = 1;

        foreach (KeyValuePair<NetworkPlayer, GameObject> item in NetworkSystem.Players) {
            PlayerMove playerMove = item.Value.GetComponent<PlayerMove>();
            if (playerMove.m_hp <= 0) {
                nbNotMoving++;
            }            
        }        

        if (_instance._nbResponse >= (NetworkSystem.Players.Count + 1 - nbNotMoving)) {
            // Queues every entry in Players, dead ones included, for the move broadcast.
            _instance.movements.Clear();
            _instance.movements.AddRange(NetworkSystem.Players.Keys);
            NextMovement();
        }
    }

    public List<NetworkPlayer> movements = new List<NetworkPlayer>();

    /// <summary>
    /// Does nothing on an empty queue. Otherwise it sends the RPCs, then clears the queue and the
    /// response count so the next round counts from zero.
    /// </summary>
    public static void NextMovement() {
        if (_instance.movements.Count > 0) {
            foreach (NetworkPlayer player in _instance.movements) {
                NetworkSystem.MyNetworkView.RPC("MoveToDestination", RPCMode.All, player);
            }
            _instance.movements.Clear();
            _instance._nbResponse = 0;

            State = GameState.Movement;
        }
    }
}
