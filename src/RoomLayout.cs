/*
 * A map room that shows art for its content and lets the local client pick it as the next move.
 * SetContent finds the content by name in GameSystem.AllRoomsContent and shows the graphic for
 * m_shape as a child, replacing the last one; UpdateToResolveContent swaps in the same content's
 * resolve art. Each frame the selector shows only while the room neighbours the local player's
 * room during Choice. Clicking such a room makes it the shared selection and the destination, and
 * sends FocusRoom to all.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RoomLayout : MonoBehaviour {
    public enum Shape { Small, Big, Rect }

    public static RoomLayout m_selected;

    public int m_id;
    public RoomType m_type;
    public Shape m_shape;
    public RoomContent m_typeSelected;
    public List<RoomLayout> m_neighbours;
    public Image m_focus;
    public GameObject m_selector;

    GameObject _graphic;

    public void SetContent(string p_name) {
        // With no content of that name, Find gives null and the next line throws.
        m_typeSelected = GameSystem.AllRoomsContent.Find(c => c.name == p_name);
        ShowGraphic(m_typeSelected.m_graphicSmall, m_typeSelected.m_graphicBig, m_typeSelected.m_graphicRect);
    }

    public void UpdateToResolveContent() {
        ShowGraphic(m_typeSelected.m_graphicSmallResolve, m_typeSelected.m_graphicBigResolve, m_typeSelected.m_graphicRectResolve);
    }

    void ShowGraphic(GameObject p_small, GameObject p_big, GameObject p_rect) {
        if (_graphic != null) {
            Destroy(_graphic);
        }
        // Big picks p_big, Rect picks p_rect, and any other shape picks p_small.
        GameObject graphic = m_shape == Shape.Big ? p_big : m_shape == Shape.Rect ? p_rect : p_small;
        _graphic = Instantiate(graphic, transform.position, Quaternion.identity) as GameObject;
        _graphic.transform.SetParent(transform, true);
    }

    public void Focus(Color p_color) {
        m_focus.color = p_color;
        m_focus.gameObject.SetActive(true);
    }

    public void LooseFocus() {
        m_focus.gameObject.SetActive(false);
    }

    public void UpdateSelector() {
        bool reachable = IsReachable();
        m_selector.SetActive(reachable);
        if (!reachable && m_selected == this) {
            m_selected = null;
        }
    }

    bool IsReachable() {
        // Checked left to right, so a server or unconnected copy never looks up a local player.
        return Network.isClient && GameSystem.State == GameState.Choice && PlayerMove.IsAlive && m_neighbours.Contains(LocalPlayer().m_room);
    }

    static PlayerMove LocalPlayer() {
        return NetworkSystem.Players[Network.player].GetComponent<PlayerMove>();
    }

    void Update() {
        UpdateSelector();
    }

    void OnMouseDown() {
        if (IsReachable()) {
            m_selected = this;
            LocalPlayer().m_destination = this;
            NetworkSystem.MyNetworkView.RPC("FocusRoom", RPCMode.All, m_id, Network.player);
            if (m_typeSelected.m_audioHint != null) {
                AudioSystem.PlayAudio(m_typeSelected.m_audioHint);
            }
        }
    }
}
