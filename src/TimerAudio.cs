/*
 * Plays countdown sounds while Timer is above 0.5 and below ActivateTime, moving between a normal
 * and a fast loop with a transition clip played once in between.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TimerAudio : MonoBehaviour
{
    [Header("***AUDIO_TIMER***")]
    public float ActivateTime;
    AudioSource source;

    public AudioClip NormalTime;
    public AudioClip NormalToFast;
    public AudioClip FastToNormal;
    public AudioClip FastTime;

    [Range(0, 20)]
    public float Timer;
    public bool IsTimerCondition()
    {
        return (Timer < ActivateTime && Timer > 0.5f);
    }

    protected virtual void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    /// <summary>
    /// Outside that window any playing clip is stopped.
    /// </summary>
    protected virtual void Update()
    {
        if (IsTimerCondition())
        {
            switch (TimerSound(Timer))
            {
                case TimeState.Normal:
                    SwitchSound(FastTime, NormalTime, NormalTime);
                    break;
                case TimeState.Fastest:
                    SwitchSound(NormalTime, NormalToFast, FastTime);
                    break;
            }
        }
        else
        {
            if(source.isPlaying)
            source.Stop();
        }
    }

    /// <summary>
    /// If the current clip is oldSound, the transition clip plays once without looping; whenever
    /// nothing plays, newSound starts looping. Example: NormalTime loops and Timer drops to 9, so
    /// NormalToFast plays once and FastTime then loops.
    /// </summary>
    void SwitchSound(AudioClip oldSound, AudioClip newPreSound, AudioClip newSound)
    {
        if (source.clip == oldSound)
        {
            source.clip = newPreSound;
            source.loop = false;
            source.Play();
        }

        if (!source.isPlaying)
        {
            source.clip = newSound;
            source.loop = true;
            source.Play();
        }
    }

    /// <summary>
    /// Times above 10 are Normal and times below 10 are Fastest; exactly 10 also falls through to
    /// Normal.
    /// </summary>
    public TimeState TimerSound(float time)
    {
        if (time < ActivateTime && time > 10)
        {
            return TimeState.Normal;
        }
        else if (time < 10)
        {
            return TimeState.Fastest;
        }
        else
        {
            return TimeState.Normal;
        }
    }
}
