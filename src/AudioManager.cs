/*
 * Exposes three audio sources through a static Instance, set in Awake, for other scripts to play.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {

    public static AudioManager Instance;
    public AudioSource backgroundMusic;
    public AudioSource newHighScoreSound;
    public AudioSource matchSound;

    void Awake()
    {
        Instance = this;
    }
}
