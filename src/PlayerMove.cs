/*
 * Controls one player's avatar. MoveToDestination starts the NavMeshAgent toward the chosen room,
 * Update detects arrival during Movement, and ResolveDestinationRoom then applies the room's
 * content. That means playing sounds, costing hp in unsafe rooms and ending the game locally on
 * death or exit, before telling other peers the room and hp through RefreshPlayer.
 */
using UnityEngine;

public class PlayerMove : MonoBehaviour {
    /// <summary>
    /// The server always counts as alive; a client checks its own avatar's hp.
    /// </summary>
    public static bool IsAlive
    {
        get {
            if (Network.isServer) {
                return true;
            } 
            return NetworkSystem.Players[Network.player].GetComponent<PlayerMove>().m_hp > 0;
        }
    }

    public static bool Exit = false;

    public string m_name;
    public int m_hp;
    public RoomLayout m_room;
    public RoomLayout m_destination;
    public Animator m_animator;
    public AudioClip m_audioHurt;
    public Color m_color;
    public NetworkPlayer m_netPlayer;
    public int m_index;
    public Transform m_transform;

    NavMeshAgent _agent;
    bool _arrived;

    void Start () {
        // Avatars start at 2 hp, so one unsafe room leaves 1 (shown as half) and a second one
        // kills.
        m_hp = 2;
        m_transform = transform;
        _agent = GetComponent<NavMeshAgent>();
	}

	void Update () {
        m_animator.SetBool("IsMoving", _agent.velocity.magnitude > 0.1);
        if (GameSystem.State == GameState.Movement) {
            if (m_destination != null && !_arrived) {
                // Distance is checked only after the path is computed, and _arrived limits
                // resolution to once per move.
                if (!_agent.pathPending && _agent.remainingDistance < 0.1) {
                    _arrived = true;
                    m_destination = null;
                    ResolveDestinationRoom();
                }
            }
        }
    }

    public void ResolveDestinationRoom() {
        // Only the owner's peer and the server run this block; other peers still apply sound,
        // damage and RefreshPlayer below.
        if (Network.player == m_netPlayer || Network.isServer)
        {
            if (Network.player == m_netPlayer)
            {
                GameSystem.State = GameState.Choice;
            }
            GameSystem.ActiveButtonGo();
            m_room.UpdateToResolveContent();
            if (Network.player == m_netPlayer && m_room.m_typeSelected.m_type == RoomType.Exit) {
                GameSystem.State = GameState.GameOver;
                Exit = true;
                GameSystem.WinScreenStatic(true);
            }
        }

        if (m_room.m_typeSelected.m_audioResolution != null)
        {
            AudioSystem.PlayAudio(m_room.m_typeSelected.m_audioResolution);
        }

        // Each peer lowers hp on its own copy of the avatar. Only the owner hears the hurt sound
        // and loses at 0 hp; the camera's hurt animation plays on every peer that resolves it.
        if (!m_room.m_typeSelected.m_isSafe) {
            m_hp--;

            if (m_netPlayer == Network.player)
            {
                if (m_audioHurt != null) {
                    AudioSystem.PlayAudio(m_audioHurt);
                }
                if (m_hp <=  0) {
                    GameSystem.State = GameState.GameOver;
                    GameSystem.WinScreenStatic(false);
                }
            }

            Camera.main.transform.GetComponentInChildren<Animator>().SetTrigger("TriggerHurt");
        }

        NetworkSystem.MyNetworkView.RPC("RefreshPlayer", RPCMode.Others, m_netPlayer, m_room.m_id, m_hp);
    }

    public void MoveToDestination() {
        // m_room becomes the destination as soon as movement starts, not on arrival.
        _arrived = false;
        if (m_destination != null) {
            _agent.SetDestination(m_destination.transform.position);
            m_room = m_destination;
        }       
    }
}
