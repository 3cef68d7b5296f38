/*
 * Plays clips through one shared AudioSource; each call swaps the clip and cuts off whatever was
 * playing.
 */
using UnityEngine;

public class AudioSystem : MonoBehaviour {
    static AudioSystem _instance;
    AudioSource _audioSource;

    public static void PlayAudio(AudioClip p_audioClip) {
        _instance._audioSource.clip = p_audioClip;
        _instance._audioSource.Play();
    }

    void Start () {
        _instance = this;
        _audioSource = audio;
    }
}
