/*
 * Plays clips by index through one shared AudioSource, and starting a clip replaces whatever was
 * playing.
 */
using UnityEngine;

public class SoundSystem : MonoBehaviour
{

    public static SoundSystem Instance;

    public AudioSource Source;

    public AudioClip[] Clips; 

    void Awake()
    {
        Instance = this;
    }

    public void AddClipAndPlay(int clipIndex)
    {
        Source.clip = Clips[clipIndex];
        Source.Play();
    }
}
