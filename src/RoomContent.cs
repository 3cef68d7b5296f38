/*
 * Asset describing one kind of room content: its type, whether it is safe, its graphics before and
 * after resolution, and its sounds.
 */
using UnityEngine;
using System;

[Serializable]
public class RoomContent : ScriptableObject {
    public RoomType m_type;
    public bool m_isSafe;

    public GameObject m_graphicSmall;
    public GameObject m_graphicBig;
    public GameObject m_graphicRect;

    public GameObject m_graphicSmallResolve;
    public GameObject m_graphicBigResolve;
    public GameObject m_graphicRectResolve;

    public AudioClip m_audioHint;
    public AudioClip m_audioResolution;
}
