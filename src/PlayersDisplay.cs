/*
 * Rebuilds the player list with one PlayerDisplay cell per player under m_rootList.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayersDisplay : MonoBehaviour {
    public GameObject m_cellPlayer;
    public Transform m_rootList;

    public void UpdateDisplay(List<PlayerMove> p_players) {
        // Destroy takes effect at frame end, so childCount stays steady during this loop.
        for (int i = 0; i < m_rootList.childCount; i++) {
            Transform t = m_rootList.GetChild(i);
            Destroy(t.gameObject);
        }

        foreach (PlayerMove player in p_players) {
            GameObject g = Instantiate(m_cellPlayer) as GameObject;
            g.GetComponent<PlayerDisplay>().SetPlayer(player);

            // Passing false keeps the cell's local layout rather than its world position.
            g.transform.SetParent(m_rootList, false);
        }
    }

	void Start () {
	
	}
	
	void Update () {
	
	}
}
