/*
 * Shows one status cell. It is tinted once with its player's color, then each frame shows the
 * dead, half or alive sprite for hp at or below 0, exactly 1, or above 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDisplay : MonoBehaviour {
    public Image m_icon;
    public Sprite m_dead;
    public Sprite m_alive;
    public Sprite m_half;

    PlayerMove player;

    public void SetPlayer(PlayerMove p_player) {
        player = p_player;
        m_icon.color = player.m_color;
    }

	void Update () {

        if (m_icon != null) {
            if (player.m_hp <= 0) {
                m_icon.sprite = m_dead;
            } else if (player.m_hp == 1) {
                m_icon.sprite = m_half;
            } else  {
                m_icon.sprite = m_alive;
            }
        }
	}
}
